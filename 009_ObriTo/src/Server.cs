/*
 * Runs a named-pipe server on background threads and passes each incoming message to the
 * CalvaBexSuit given to the constructor. Start launches a listener that loops: it creates a new
 * duplex, overlapped pipe instance on PipeName, waits for a client, and hands the connection to
 * its own STA reader thread. PipeName must be set before Start. Readers decode ASCII text split on
 * '|' and dispatch by message ID, while SendMessage writes UTF-16 text to every connected client.
 * The clients list is shared by the listener, readers, SendMessage and Stop, and every change to
 * it or walk over it holds a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;



namespace ObriTo
{
    public class Server
    {
        #region Pipe Apis

        /// <summary>
        /// Open-mode flags for CreateNamedPipe: 3 is PIPE_ACCESS_DUPLEX, so the server can both
        /// read and write, and FILE_FLAG_OVERLAPPED makes the connect and the stream's I/O
        /// asynchronous.
        /// </summary>
        public const UInt32 DUPLEX = 0x00000003;
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        /// <summary>
        /// Win32 error codes checked after ConnectNamedPipe: 535 means a client was already
        /// connected, and 997 means the connect is still pending.
        /// </summary>
        public const int ERROR_PIPE_CONNECTED = 535;
        public const int ERROR_IO_PENDING = 997;
        public const UInt32 GENERIC_WRITE = 0x40000000;


        #region Import methods

        /// Managed API: Create named pipe
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(
        String pipeName,
        uint dwOpenMode,
        uint dwPipeMode,
        uint nMaxInstances,
        uint nOutBufferSize,
        uint nInBufferSize,
        uint nDefaultTimeOut,
        IntPtr lpSecurityAttributes);


        /// Managed API: Wait for a client to connect to named pipe.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);

        /// Managed API: Flush named pipe.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FlushFileBuffers(IntPtr hHandle);

        /// Managed API: Disconnect from named pipe.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DisconnectNamedPipe(IntPtr hHandle);

        /// Managed API: Close named pipe handle.
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hHandle);

        #endregion

        /// <summary>
        /// One connected pipe instance. Read closes its stream and handle and removes it from
        /// clients when the client leaves; Stop closes the handle directly.
        /// </summary>
        public class Client
        {
            // Client Connection Handle
            public SafeFileHandle handle;

            // File stream to communicate with Client
            public FileStream stream;

            // Thread reading from the Client
            public Thread thread;

        } // End of class: Client




        private string pipeName;
        public string PipeName
        {
            get { return pipeName; }
            set { pipeName = value; }
        }

        /// <summary>
        /// readThread only holds the most recently started reader; each Client keeps its own
        /// thread, and Stop uses those.
        /// </summary>
        private Thread listenThread;
        private Thread readThread;
        private bool running;
        public bool Running
        {
            get { return running; }
        }

        private List<Client> clients;
        private CalvaBexSuit m_rpcSuit;

        /// <summary>
        /// Used for the pipe's input and output buffers, the FileStream buffer and the read buffer,
        /// so one Read returns at most 100000 bytes.
        /// </summary>
        public const int BUFFER_SIZE = 100000;

        public Server(CalvaBexSuit rpcSuit)
        {
            m_rpcSuit = rpcSuit;
            clients = new List<Client>();

        }

        /// <summary>
        /// running is set after the listener starts and is not cleared if the listener ends, so
        /// Running can stay true after a failed pipe creation.
        /// </summary>
        public void Start()
        {
            listenThread = new Thread(new ThreadStart(ListenForClients));
            listenThread.Start();
            running = true;
        }
        /// <summary>
        /// Aborts the listener and every reader and closes each client handle, then waits one
        /// second before Running reports false.
        /// </summary>
        public void Stop()
        {
            if (listenThread != null)
            {
                listenThread.Abort();
            }
            lock (clients)
            {
                foreach (Client c in clients)
                {
                    c.thread.Abort();
                    c.handle.Close();
                }
            }
            Thread.Sleep(1000);
            running = false;
        }

        private void ListenForClients()
        {
            while (true)
            {
                SafeFileHandle clientHandle =
                  CreateNamedPipe(
                      pipeName,             // The unique pipe name.
                      DUPLEX | FILE_FLAG_OVERLAPPED,   // The pipe is bi-directional
                      0,        // Byte type pipe 
                      255,                  // Maximum number of instances
                      BUFFER_SIZE,          // Output buffer size
                      BUFFER_SIZE,          // Input buffer size
                      0u,                   // Time-out interval
                      System.IntPtr.Zero            // Pipe security attribute   
                  );

                // If creation fails, e.g. because 255 instances already exist, the loop ends and
                // no later client is accepted.
                if (clientHandle.IsInvalid)
                    return;

                // The pipe is overlapped: the connect completes when the event is set. A client
                // that connected before the call is reported as ERROR_PIPE_CONNECTED.
                ManualResetEvent connected = new ManualResetEvent(false);
                NativeOverlapped overlapped = new NativeOverlapped();
                overlapped.EventHandle = connected.SafeWaitHandle.DangerousGetHandle();
                // The OVERLAPPED structure is copied to unmanaged memory so it keeps a fixed
                // address while the connect is pending; it is freed only after the wait returns.
                IntPtr lpOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
                Marshal.StructureToPtr(overlapped, lpOverlapped, false);
                int success = ConnectNamedPipe(clientHandle, lpOverlapped);
                int error = Marshal.GetLastWin32Error();
                // WaitOne has no timeout, so the listener blocks here until a client connects.
                if (success == 0 && error == ERROR_IO_PENDING)
                    success = connected.WaitOne() ? 1 : 0;
                Marshal.FreeHGlobal(lpOverlapped);
                connected.Close();

                // The connect counts as made if the wait succeeded or the client was already
                // connected; otherwise the handle is closed and listening stops.
                if (success == 0 && error != ERROR_PIPE_CONNECTED)
                {
                    clientHandle.Close();
                    return;
                }

                Client c = new Client();
                c.handle = clientHandle;
                // isAsync must be true because the handle was opened overlapped; reads and writes
                // for this client go through this stream.
                c.stream = new FileStream(clientHandle, FileAccess.ReadWrite, BUFFER_SIZE, true);
                readThread = new Thread(new ParameterizedThreadStart(Read));
                c.thread = readThread;
                lock (clients)
                {
                    clients.Add(c);
                }
                // The apartment state can only be set before Start.
                readThread.SetApartmentState(System.Threading.ApartmentState.STA);
                readThread.Start(c);
            }
        }

        /// <summary>
        /// Loops until the client closes its end (a read of 0 bytes) or a read throws. Each chunk
        /// read is handled as one whole message of the form id|param|title[|replyToken]. For
        /// example, "1006|Low disk|Alert" calls GetPipeData("1006", "Low disk", "Alert", "#f65a5a",
        /// ""). IDs 10 and 11 pass the whole split array to GetPipeDataMessageTo, and any other ID
        /// uses the second color plus the reply token, which is empty when there are only three
        /// fields.
        /// </summary>
        private void Read(object clientObj)
        {
            Client client = (Client)clientObj;

            byte[] readBuffer = new byte[BUFFER_SIZE];
            ASCIIEncoding encoder = new ASCIIEncoding();
            while (true)
            {
                int bytesRead = 0;
                try
                {
                    bytesRead = client.stream.Read(readBuffer, 0, BUFFER_SIZE);
                }
                catch (Exception e)
                {
                    break;
                }

                if (bytesRead == 0)
                {
                    break;
                }

                try
                {
                    string incomingMsg = encoder.GetString(readBuffer, 0, bytesRead);
                    string msgID = string.Empty;
                    string msgParam = string.Empty;
                    string title = string.Empty;
                    string replyToken = string.Empty;

                    string[] param_list = incomingMsg.Split('|');

                    // A message with fewer than three fields throws here; the catch logs it and
                    // the loop keeps reading.
                    msgID = param_list[0];
                    msgParam = param_list[1];
                    title = param_list[2];
                    if (param_list.Length > 3)
                    {
                        replyToken = param_list[3];
                    }

                    if (msgID == "1006" || msgID == "1007" || msgID == "1011" || msgID == "1014" || msgID == "1015" || msgID == "1016" || msgID == "1017" || msgID == "1018" || msgID == "1021")
                        m_rpcSuit.GetPipeData(msgID, msgParam, title, "#f65a5a", "");
                    else if (msgID == "10" || msgID == "11")
                        m_rpcSuit.GetPipeDataMessageTo(msgID, msgParam, param_list, "#145f8e");
                    else
                    {
                        m_rpcSuit.GetPipeData(msgID, msgParam, title, "#145f8e", replyToken);
                    }
                   
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("exception in pipe message; " + ex.ToString());
                }
            }
            encoder = null;
            readBuffer = null;
            // The stream is closed before its handle. The client is then removed under the lock,
            // so SendMessage stops writing to it.
            client.stream.Close();
            client.handle.Close();
            client.stream.Dispose();
            lock (clients)
            {
                clients.Remove(client);
            }
            client = null;
        }
        /// <summary>
        /// Encodes once as UTF-16 little-endian with no byte order mark and writes the same bytes
        /// to each client while holding the lock, so no client is added or removed mid-send.
        /// Incoming messages, by contrast, are read as ASCII.
        /// </summary>
        public void SendMessage(string message)
        {
            lock (clients)
            {
                UnicodeEncoding encoder = new UnicodeEncoding();
                byte[] bsMessage = encoder.GetBytes(message);

                foreach (Client c in clients)
                {
                    // A client that has gone away must not keep the message from the others.
                    try
                    {
                        c.stream.Write(bsMessage, 0, bsMessage.Length);
                        c.stream.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

    }
}
