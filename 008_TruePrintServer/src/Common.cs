/*
 * Receives print jobs over a named pipe as typed binary blocks, hands each document and its pages
 * to a plugin object by reflection, and then reports the finished PDF path over a local TCP
 * socket. PipeThread accepts one client at a time and expects a start-document block first. It
 * passes the same reader to makeDocument, which calls makePage for each start-page block until an
 * end-document block arrives. The block classes each consume a fixed layout, so their read order
 * must match the sender's byte layout exactly. LogWriter appends timestamped lines to a trace file
 * under a shared lock and swallows its own errors.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace TruePrintServer
{
    public class LogWriter
    {
        /// <summary>
        /// The path is joined to the filename with no separator, so it must end with one for the
        /// file to land inside the directory.
        /// </summary>
        static string LogLocation = RPCPrintServer.App.dataPath;
        static string logFilename = "RPCPrintTrace.txt";
        /// <summary>
        /// Public and static, so every caller in the process serialises on this one object and
        /// appends cannot interleave or collide on the open file.
        /// </summary>
        public static object logLock = new object();

        public static void MakeLogEntry(string Message)
        {
            try
            {
                lock (logLock)
                {
                    if (File.Exists(LogLocation + logFilename))
                    {
                        StreamWriter outFile = File.AppendText(LogLocation + logFilename);
                        outFile.WriteLine("Data Time:" + DateTime.Now + "-->" + Message);
                        outFile.Close();
                    }
                    else
                    {
                        // CreateDirectory does nothing if the directory exists; it only matters on
                        // the first entry, when the file is created.
                        Directory.CreateDirectory(LogLocation);
                        StreamWriter outFile = File.CreateText(LogLocation + logFilename);
                        outFile.WriteLine("Data Time:" + DateTime.Now + "-->" + Message);
                        outFile.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Every block starts with a 5-byte header: a little-endian 32-bit length, then a one-byte type
    /// matching the BLOCK_ constants. readHeader returns true whenever it returns; a short stream
    /// throws EndOfStreamException instead.
    /// </summary>
    class pipemessageheader
    {
        public uint blockLength;
        public byte blockType;
        public bool readHeader(BinaryReader reader)
        {
            blockLength = reader.ReadUInt32();
            blockType = reader.ReadByte();
            return true;
        }
    }

    class startDocBlock
    {
        public uint jobID;
        public String docName;
        public bool readDocBlock(BinaryReader reader)
        {
            jobID = reader.ReadUInt32();
            docName = "";
            byte nextChar = reader.ReadByte();
            // The name field takes 256 bytes either way. For "abc" the loop reads a, b, c and the
            // 0, then ReadBytes(252) skips the rest. For a 255-character name it reads 256 bytes
            // and then ReadBytes(0). Each byte becomes one char, so the text is single-byte.
            while ((nextChar != 0) && (docName.Length < 255))
            {
                docName += Convert.ToChar(nextChar).ToString();
                nextChar = reader.ReadByte();
            }
            reader.ReadBytes(255 - docName.Length); // If the string was shorter than 255, read the remaining bytes so that we are positioned for the next block
            return true;
        }

    }

    class startPageBlock
    {
        public uint jobID;
        public bool readPageBlock(BinaryReader reader)
        {
            jobID = reader.ReadUInt32();
            return true;
        }
    }

    /// <summary>
    /// Carries the job ID and the byte count of the page data that follows directly after this
    /// block.
    /// </summary>
    class endPageBlock
    {
        public uint jobID;
        public uint dataLen;
        public bool readPageBlock(BinaryReader reader)
        {
            jobID = reader.ReadUInt32();
            dataLen = reader.ReadUInt32();
            return true;
        }
    }

    public partial class Listener
    {
        /// <summary>
        /// Cleared when the pipe cannot be created, which skips the accept loop entirely.
        /// </summary>
        public static bool bRunning = true;

        //Pipe message types
        private const byte BLOCK_STARTDOC = 1;
        private const byte BLOCK_STARTPAGE = 2;
        private const byte BLOCK_ENDPAGE = 3;
        private const byte BLOCK_ENDDOC = 4;
        private const byte BLOCK_RAWDATA = 5;
        /// <summary>
        /// Members are found by name at call time, so the plugin needs public instance methods
        /// startDocument(name, jobID), writePage(pageNumber, stream) and endDocument(); a mismatch
        /// shows up only as a logged exception.
        /// </summary>
        public static object plugin = null;
        private static Type pluginType = null;
        public static bool IsPluginLoaded = false;

        RPCPrintServer.PrintProgress printProgress;

        public void PipeThread(object frm)
        {
            NamedPipeServerStream pipeServer = null;

            try
            {
                PipeSecurity ps = new PipeSecurity();
                // Users may read and write. The current identity and SYSTEM get full control.
                ps.AddAccessRule(new System.IO.Pipes.PipeAccessRule("Users", PipeAccessRights.ReadWrite, AccessControlType.Allow));
                ps.AddAccessRule(new System.IO.Pipes.PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));
                ps.AddAccessRule(new System.IO.Pipes.PipeAccessRule("SYSTEM", PipeAccessRights.FullControl, AccessControlType.Allow));
                // One server instance in byte mode, so only one client can connect at a time; the
                // in buffer is 2048 bytes and the out buffer 1024.
                pipeServer = new NamedPipeServerStream("RPCPrintserver", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 2048, 1024, ps);
            }
            catch (Exception e)
            {
                LogWriter.MakeLogEntry("Cannot create printserver pipe:" + e.Message);
                bRunning = false;
            }

            while (bRunning)
            {
                try
                {
                    LogWriter.MakeLogEntry("PipeThread - Waiting for connection");
                    // The same server stream is reused after each Disconnect, so jobs are handled
                    // strictly one after another.
                    pipeServer.WaitForConnection(); //Blocks until a connection is established
                    LogWriter.MakeLogEntry("PipeThread - Connection Received");
                    pipemessageheader h = new pipemessageheader();
                    BinaryReader reader = new BinaryReader(pipeServer);
                    if (h.readHeader(reader))
                    {
                        // A connection must open with a start-document block. Anything else is
                        // logged and the client is dropped.
                        if (h.blockType == BLOCK_STARTDOC)
                        {
                            LogWriter.MakeLogEntry("PipeThread - StartDoc");
                            makeDocument(reader);
                        }
                        else
                        {
                            LogWriter.MakeLogEntry("pipeThread - Invalid block type - " + h.blockType.ToString());
                        }
                    }
                    pipeServer.Disconnect();
                    LogWriter.MakeLogEntry("PipeThread - Finished processing print job");
                }
                catch (Exception e)
                {
                    LogWriter.MakeLogEntry("PipeThread - Exception: " + e.Message);
                    // Disconnecting here too frees the single pipe instance for the next
                    // WaitForConnection.
                    pipeServer.Disconnect();
                }
            }
        }

        /// <summary>
        /// Returns -1 if startDocument fails, 1 if a page is not closed by an end-page block,
        /// otherwise 0. A short read in the loop throws out to PipeThread's catch.
        /// </summary>
        int makeDocument(BinaryReader reader)
        {
            int ret = 0;
            int pageNumber = 1;

            startDocBlock d = new startDocBlock();
            d.readDocBlock(reader);

            if (!IsPluginLoaded)
            {
                loadPlugin();
                LogWriter.MakeLogEntry("Load plugin first time");
            }
            try
            {
                printProgress = new RPCPrintServer.PrintProgress();
                printProgress.Show();
                pluginType.InvokeMember("startDocument", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, plugin, new object[] { d.docName, d.jobID });
            }
            catch (Exception e)
            {
                LogWriter.MakeLogEntry("makeDocument - exception calling startDocument: " + e.Message);
                return -1;
            }

            pipemessageheader h = new pipemessageheader();
            // This seed only lets the loop start; the first header read overwrites it.
            h.blockType = BLOCK_STARTPAGE;
            while ((h.blockType != BLOCK_ENDDOC) && (ret == 0))
            {

                if (h.readHeader(reader))
                {
                    if (h.blockType == BLOCK_STARTPAGE)
                    {
                        // Page numbers start at 1 and grow for every start-page block, including
                        // pages whose writePage call failed.
                        ret = makePage(reader, pageNumber++);
                    }
                    else if (h.blockType == BLOCK_ENDDOC)
                    {
                        try
                        {
                            pluginType.InvokeMember("endDocument", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, plugin, null);
                            printProgress.Close();
                            printProgress = null;
                            GC.Collect(3);
                            GC.SuppressFinalize(pluginType);
                            // An exception here, such as a refused socket connection, goes to the
                            // catch below, which still restarts the process.
                            SendMessageTORPCService(d.jobID.ToString(), d.docName);
                            // Dispatcher.Invoke runs the restart and kill on the application's UI
                            // thread and blocks this thread until that delegate returns.
                            System.Windows.Application.Current.Dispatcher.Invoke(delegate
                            {
                                System.Windows.Forms.Application.Restart();
                                Process.GetCurrentProcess().Kill();
                            });
                            h = null;
                        }
                        catch (Exception e)
                        {
                            GC.Collect(3);
                            GC.SuppressFinalize(pluginType);
                            // The restart also runs when endDocument or the report fails; the
                            // error is logged only after Invoke returns.
                            System.Windows.Application.Current.Dispatcher.Invoke(delegate
                            {
                                System.Windows.Forms.Application.Restart();
                                Process.GetCurrentProcess().Kill();
                            });
                            LogWriter.MakeLogEntry("makeDocument - exception calling startDocument: " + e.Message);
                        }
                        return ret;
                    }
                    else
                    {
                        LogWriter.MakeLogEntry("makeDocument - Invalid block type- " + h.blockType.ToString());
                    }
                }
            }

            return ret;
        }

        public void SendMessageTORPCService(string JobId, string DocumentName)
        {
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CalvaBex\Print\";
            string documentPath = string.Empty;
            // A name that cannot be a filename leaves the PDF at JobId\Document.pdf. Otherwise it
            // is moved to the base folder as name_timestamp.pdf.
            if (DocumentName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                documentPath = filepath + @"\" + JobId + @"\" + "Document.pdf";
                LogWriter.MakeLogEntry("SendMessageTORPCService - Document name " + documentPath);
            }
            else
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // Timestamp parts are joined without padding or separators; hour 9, minute 5
                    // and second 7 give "957".
                    string newPath = filepath + @"\" + DocumentName + "_" + now.Year + now.Month + now.Day + now.Hour + now.Minute + now.Second + ".pdf";
                    File.Move(filepath + @"\" + JobId + @"\" + "Document.pdf", newPath);
                    documentPath = newPath;
                }
                catch (Exception e)
                {
                    // If the move fails, for example because the target exists, the untouched job
                    // path is reported instead.
                    documentPath = filepath + @"\" + JobId + @"\" + "Document.pdf";
                    LogWriter.MakeLogEntry("Exception in SendMessageTORPCService - Document name [" + e.ToString() + "]" + documentPath);
                }
            }
            System.Net.IPEndPoint remoteEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 25099);
            // Connect runs outside the try, so connection failures escape to makeDocument's catch
            // rather than being logged here.
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);


            sock.Connect(remoteEndPoint);
            // Stores the socket in the shared singleton, whose Send writes to whichever socket was
            // set last.
            SocketCommunication.GetInstance.SetSocketObject(sock);
            try
            {
                byte[] bToSend = System.Text.Encoding.UTF8.GetBytes(documentPath);
                //Send Length first
                int iBytesToSend = bToSend.Length;
                // The frame is a 4-byte length in machine byte order followed by the UTF-8 path.
                // On little-endian hardware an 8-byte path sends 08 00 00 00 first.
                byte[] arr = BitConverter.GetBytes(iBytesToSend);
                SocketCommunication.GetInstance.Send(arr, 4);
                SocketCommunication.GetInstance.Send(bToSend, iBytesToSend);
            }
            catch (Exception e)
            {
                LogWriter.MakeLogEntry("Exception in SendMessageTORPCService - " + e.ToString());
            }
        }
        /// <summary>
        /// Expects the start-page body to be followed directly by an end-page block. Returning 1
        /// when it is not stops makeDocument's loop. writePage failures are only logged and return
        /// 0, so later pages still go out.
        /// </summary>
        int makePage(BinaryReader reader, int pageNumber)
        {
            int ret = 0;
            MemoryStream pageStream = null;
            startPageBlock p = new startPageBlock();
            p.readPageBlock(reader);
            pipemessageheader h = new pipemessageheader();
            if (h.readHeader(reader))
            {
                if (h.blockType == BLOCK_ENDPAGE)
                {
                    endPageBlock e = new endPageBlock();
                    e.readPageBlock(reader);
                    // Lengths above int.MaxValue become negative after the cast, and ReadBytes
                    // then throws ArgumentOutOfRangeException. A length of 1000 reads 1000 bytes
                    // into a MemoryStream for the plugin.
                    byte[] data = reader.ReadBytes((int)e.dataLen);
                    pageStream = new MemoryStream(data);
                    try
                    {
                        pluginType.InvokeMember("writePage", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, plugin, new object[] { pageNumber, pageStream });
                    }
                    catch (Exception err)
                    {
                        LogWriter.MakeLogEntry("makePage - exception calling writePage: " + err.Message);
                    }
                }
                else
                {
                    LogWriter.MakeLogEntry("makePage - Invalid block type, expected endPage but got - " + h.blockType.ToString());
                    ret = 1;
                }
            }
            else
            {
                LogWriter.MakeLogEntry("makePage - failed to read header from pipe");
            }
            return ret;
        }
    }
}
