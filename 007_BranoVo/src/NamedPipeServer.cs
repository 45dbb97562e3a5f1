/*
 * Receives control messages from a local process over a Win32 named pipe and applies them to the
 * app's connection settings. Start runs PInvokeNativePipeServer on its own thread, which creates
 * one duplex message-mode instance named PipeName and waits for a single client. It then reads
 * messages of up to 4096 bytes, splits each on '|' into an id and values, sets App fields, and
 * calls Reconnection or CloseFT on the MainWindow. A failed or empty read, or any exception,
 * closes the handle in hPipe and starts MainWindow.StartServerPipe on a new thread, so a fresh
 * server replaces this one.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Pipes;
using System.Windows;

/// <summary>
/// Named pipe server created with the win32 API.
/// The named pipe is created with the message type; the transmitted bytes are read and converted to a string,
/// and the message is then dispatched to the file transfer host.
/// The PInvoke native server gives you more control over the named pipe and security.
/// </summary>
public class NamedPipeServer
{
    /// <summary>
    /// Size of both pipe buffers and of the read buffer; a message longer than this does not fit in
    /// one read.
    /// </summary>
    private const int BUFFER_SIZE = 4096;
    private string pipeName;

    private System.Threading.Thread ServerThread;
    private BranoVo.MainWindow m_FTHost;

    /// <summary>
    /// Must be set before Start, since the pipe is created under this name on the server thread.
    /// </summary>
    public string PipeName
    {
        get { return pipeName; }
        set { pipeName = value; }
    }
    #region Methods
    #region public
    /// <summary>
    /// Constructor
    /// </summary>
	public NamedPipeServer(BranoVo.MainWindow ftHost)
    {
        this.m_FTHost = ftHost;
    }
    /// <summary>
    /// Handle of the current pipe instance, written on the server thread and closed by ClosePipe.
    /// </summary>
    IntPtr hPipe = IntPtr.Zero;
    /// <summary>
    /// Start the named pipe
    /// </summary>
    public void Start()
    {
        // Each Start creates a new thread, which serves one pipe instance until its client goes
        // away.
        ServerThread = new System.Threading.Thread(this.PInvokeNativePipeServer);
        ServerThread.Start();
    }
    #endregion
    #region private
    /// <summary>
    /// Creates the named pipe, waits for the client and processes its messages.
    /// </summary>
    private void PInvokeNativePipeServer()
    {
        // No security attributes are passed, so the pipe gets the default security descriptor
        // (full control for LocalSystem, administrators and the creator owner).
        IntPtr ptrSecurityAttributes = IntPtr.Zero;

        // Create an instance of a named pipe
        if (BranoVo.App.TestingLogEnable)
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("before Pipe Creation.");
        }
        // Message read mode and message type make each ReadFile return one whole message, and
        // PIPE_WAIT makes ConnectNamedPipe and ReadFile block this thread.
        hPipe = NamedPipeServerNative.CreateNamedPipe(
           PipeName,
           PipeOpenMode.PIPE_ACCESS_DUPLEX,
           PipeMode.PIPE_READMODE_MESSAGE |
           PipeMode.PIPE_TYPE_MESSAGE |
           PipeMode.PIPE_WAIT,
           NamedPipeServerNative.PIPE_UNLIMITED_INSTANCES,
           BUFFER_SIZE,
           BUFFER_SIZE,
           0,
           ptrSecurityAttributes);

        if (BranoVo.App.TestingLogEnable)
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("After Pipe Creation.");
        }
        // Win32 returns INVALID_HANDLE_VALUE (-1) on failure; the thread then logs and ends
        // without starting a new server.
        if (hPipe.ToInt32() == NamedPipeServerNative.INVALID_HANDLE_VALUE)
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("Unable to create named pipe----" + NamedPipeServerNative.GetLastError());
            return;
        }

        FileBrowser.cs.RPCFTLog.WriteLogFile("The named pipe" + PipeName + " is created.");
        FileBrowser.cs.RPCFTLog.WriteLogFile("Waiting for the client's connection...");

        // ConnectNamedPipe can return false with ERROR_PIPE_CONNECTED when the client connected
        // between creation and this call; that case still counts as connected.
        if (!(NamedPipeServerNative.ConnectNamedPipe(hPipe, IntPtr.Zero) ||
           NamedPipeServerNative.GetLastError() == NamedPipeServerNative.ERROR_PIPE_CONNECTED))
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("Error occurred while connecting to the client:");
            NamedPipeServerNative.CloseHandle(hPipe);
            return;
        }
        if (BranoVo.App.TestingLogEnable)
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("Pipe Connected.");
        }
        // This single instance of the named pipe has a client connected to it. Do the communication.
        byte[] bRequest = new byte[BUFFER_SIZE];


        string messageFromClient;
        uint cbBytesRead, nRequestSize;
        bool bResult;

        try
        {
            while (true)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Read File for Pipe.");
                nRequestSize = BUFFER_SIZE;
                bResult = NamedPipeServerNative.ReadFile(
                      hPipe,
                      bRequest,
                      nRequestSize,
                      out cbBytesRead,
                      IntPtr.Zero);

                // False or zero bytes means the client closed, or a message did not fit the buffer
                // (ERROR_MORE_DATA); either way this instance closes and a new one is started.
                if (bResult == false || cbBytesRead == 0)
                {
                    if (BranoVo.App.TestingLogEnable)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("bResult: " + bResult + " cbBytesRead: " + cbBytesRead + " Pipe broken: " + NamedPipeServerNative.GetLastError());
                    }

                    ClosePipe();
                    System.Threading.Thread ServerThread = new System.Threading.Thread(m_FTHost.StartServerPipe);
                    ServerThread.Start();
                    // The break ends this thread; the newly started thread owns the next pipe.
                    break;
                }
                else
                {
                    if (BranoVo.App.TestingLogEnable)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Receives bytes: " + cbBytesRead + " bRequest.Length: " + bRequest.Length);
                    }
                    if (cbBytesRead > 0)
                    {
                        // Decoded as ASCII over only the bytes read; values are trimmed of '\0'
                        // because the sender may include a terminator.
                        messageFromClient = System.Text.Encoding.ASCII.GetString(bRequest, 0, (int)cbBytesRead);

                        if (BranoVo.App.TestingLogEnable)
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Receives bytes; Message  : " + (messageFromClient.StartsWith("322") ? "322|<user details>" : messageFromClient.Trim()));

                        // The format is id|value, with further '|' fields for some ids. A message
                        // without '|' throws on sArr[1] and goes to the catch block, which
                        // restarts the pipe.
                        string[] sArr = messageFromClient.Split('|');
                        string msg_id = sArr[0].Trim('\0');
                        string recVal = sArr[1].Trim('\0');

                        // Unknown ids are ignored; a non-numeric value passed to Convert.ToInt32
                        // throws and also restarts the pipe.
                        switch (msg_id)//identify the message
                        {
                            case "300":
                                BranoVo.App.connType = Convert.ToInt32(recVal);
                                break;
                            case "301":
                                BranoVo.App.IP = recVal.Trim();
                                break;
                            case "302":
                                BranoVo.App.port = Convert.ToInt32(recVal.Trim());
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received msg to reconnect 302");
                                this.m_FTHost.Reconnection(true);
                                break;
                            case "312":
                                BranoVo.App.bestProxy = recVal.Trim();
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received best proxy 312");
                                this.m_FTHost.Reconnection(true);
                                break;
                            // Needs five fields: id, then username, HostMacID, hostdesc and
                            // hostkey from fields 1 to 4, before reconnecting.
                            case "322":
                                BranoVo.App.username = recVal.Trim();
                                BranoVo.App.HostMacID = sArr[2].Trim('\0');
                                BranoVo.App.hostdesc = sArr[3].Trim('\0');
                                BranoVo.App.hostkey = sArr[4].Trim('\0');
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received user details");
                                this.m_FTHost.Reconnection(true);
                                break;
                            case "303":
                                this.m_FTHost.CloseFT();
                                break;
                            case "901":
                                BranoVo.App.bestProxy = recVal.Trim('\0');
                                BranoVo.App.connType = 4;
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received msg to reconnect - new connection websock");
                                this.m_FTHost.Reconnection(true);
                                break;
                            // Carries the port in field 1 and the IP in field 2, and sets the
                            // connection type to 3 before reconnecting.
                            case "902":
                                BranoVo.App.connType = 3;
                                BranoVo.App.port = Convert.ToInt32(recVal.Trim());
                                BranoVo.App.IP = sArr[2].Trim('\0');
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received msg to reconnect - LAN launch with port " + BranoVo.App.port + " and IP " + BranoVo.App.IP);
                                this.m_FTHost.Reconnection(true);
                                break;

                        }
                    }

                    // Called after each message, before the next blocking read.
                    NamedPipeServerNative.FlushFileBuffers(hPipe);
                }

            }
        }
        catch (System.Exception ex1)
        {
            if (BranoVo.App.TestingLogEnable)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception Pipe broken: " + NamedPipeServerNative.GetLastError());
            }
            ClosePipe();
            System.Threading.Thread ServerThread = new System.Threading.Thread(m_FTHost.StartServerPipe);
            ServerThread.Start();
        }

    }

    /// <summary>
    /// Closes the handle if one was created; hPipe keeps its value afterwards.
    /// </summary>
    public void ClosePipe()
    {
        if (hPipe != IntPtr.Zero)
        {
            NamedPipeServerNative.CloseHandle(hPipe);
        }
    }
    /// <summary>
    /// This function creates a named pipe server instance with the .Net System.IO.Pipes classes.
    /// </summary>
    private static void BCLSystemIOPipeServer()
    {
        NamedPipeServerStream pipeServer = null;
        try
        {
            // Create a named pipe with the name 'HelloWorld'
            String pipename = "HelloWorld";

            // Set up access rule 
            PipeSecurity ps = new PipeSecurity();
            // This access rule is the only one added, granting the current Windows user read and
            // write on the pipe.
            ps.SetAccessRule(new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

            pipeServer = new NamedPipeServerStream(
                pipename,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                System.IO.Pipes.PipeTransmissionMode.Message,
                System.IO.Pipes.PipeOptions.None,
                BUFFER_SIZE,
                BUFFER_SIZE,
                ps,
                HandleInheritability.None);

            Console.WriteLine("The named pipe, {0}, is created", pipename);
            Console.WriteLine("Waiting for the client's connection...");

            // Wait for the client to connect
            pipeServer.WaitForConnection();

            String messageFromClient;
            // Receive a request from client

            byte[] bRequest = new byte[BUFFER_SIZE];

            // Reads and replies until IsMessageComplete; a message larger than BUFFER_SIZE takes
            // more passes, and each pass is answered with the same fixed reply.
            do
            {
                // Process the request property.
                int nBytesRead = pipeServer.Read(bRequest, 0, BUFFER_SIZE);
                // Decodes the whole buffer, not just nBytesRead, and strips trailing '\0' padding.
                messageFromClient = System.Text.Encoding.UTF8.GetString(bRequest).TrimEnd('\0');

                // Displays the message from client
                Console.WriteLine(
                   "Receives {0} bytes; Message: \"{1}\"",
                   nBytesRead,
                   messageFromClient);

                // Sends response the client

                String messageToClient = "Default response from server" + '\0';
                byte[] bResponse = Encoding.UTF8.GetBytes(messageToClient);
                int nBytesWritten = bResponse.Length;
                pipeServer.Write(bResponse, 0, nBytesWritten);


                Console.WriteLine(
                   "Replies {0} bytes; Message: \"{1}\"",
                   nBytesWritten,
                   messageToClient.TrimEnd('\0'));

            } while (!pipeServer.IsMessageComplete);

            // Flush the pipe to allow the client to read the pipe's contents 
            // before disconnecting. Then disconnect the client's connection.
            pipeServer.Flush();
            // After one message the client is disconnected and the finally block closes the
            // stream, so this routine serves a single client.
            pipeServer.Disconnect();
        }
        catch (System.Exception ex)
        {
            Console.WriteLine("The server throws the error: {0}", ex.Message);
        }
        finally
        {
            if (pipeServer != null)
            {
                pipeServer.Close();
            }
        }
    }
}
#endregion
#endregion
