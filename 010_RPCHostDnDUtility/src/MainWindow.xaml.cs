/*
 * Runs the host end of a file exchange with a remote viewer over a websocket routed through a
 * proxy. The constructor connects synchronously. A background thread then reads one command byte
 * at a time and hands each command to a handler that reads and writes length-prefixed fields
 * through the shared SocketCommunication instance, so every handler must consume exactly the bytes
 * the viewer sends for that command. Viewer paths are remapped under a host destination folder
 * chosen when a drop list arrives; received files go to a temporary file renamed on completion,
 * and outgoing files are streamed in chunks. Progress is drawn through the Dispatcher and mirrored
 * into RPCSettings.ini, which a separate thread polls to drive a native progress dialog; most end
 * states shut the application down and kill the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using System.Security.Principal;
using RPCHostDnDUtility.CommonClasses;
using System.Net.NetworkInformation;
using System.IO.Compression;
using zlib;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace RPCHostDnDUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region "Global Variables"
        /// <summary>
        /// Raw socket that Reconnection shuts down when it is still connected, and that
        /// InitiateBackupFromHost hands to FileTransferEngine.DoUpload for host-initiated uploads.
        /// </summary>
        Socket senderSock;

        /// <summary>
        /// Websocket link to the proxy. InitializeClientSocketForWebSocket replaces it only when it
        /// is null or disconnected, and the receive loop keeps running only while it is non-null
        /// and connected.
        /// </summary>
        private RPCWebSocketClient webSockClient = null;

        /// <summary>
        /// Set true once the connection wait loop ends without failure; TimeOutForWS reads it 20
        /// seconds after the attempt starts to decide whether to give up.
        /// </summary>
        public bool IsWSConnSuccess = false;
        /// <summary>
        /// Raised by the timeout callback or by an empty proxy topic. It breaks the connection wait
        /// loop and makes Reconnection skip starting the receive thread and restore the cursor
        /// instead.
        /// </summary>
        public bool WSFailed = false;
        /// <summary>
        /// Viewer OS type byte stored by ReadAndSendOSType; a value of 5 makes every 8-byte size
        /// field be read as a 32-bit integer from its first four bytes.
        /// </summary>
        public int RPC_FT_V_OSTYPE = 0;
        /// <summary>
        /// Host OS type returned to the viewer; Send is given only the first byte of its
        /// little-endian form, which holds the value 1.
        /// </summary>
        public int RPC_FT_H_OSTYPE = 1;

        /// <summary>
        /// Thread running ReceiveDataFromWebSocketHost; Reconnection and OnClose abort it so that
        /// no two readers pull commands from the same stream.
        /// </summary>
        private Thread ReceiveThread;

        /// <summary>
        /// Source root on the viewer side, already converted by WindowsPath; its length is cut off
        /// the front of every incoming path to get the part relative to the drop.
        /// </summary>
        private string ViewerSource = string.Empty;
        /// <summary>
        /// Host folder that relative paths are joined to. It is set per drop list and emptied when
        /// the chosen path is not an existing directory, in which case joined paths start with a
        /// backslash.
        /// </summary>
        private string HostDestination = string.Empty;

        /// <summary>
        /// Running byte total of files sent or received in this process, folded into the FTFileSize
        /// ini value by UpdateFTSizeInIni.
        /// </summary>
        private long TotalSizeForthisSession = 0;
        /// <summary>
        /// Sum of the per-item sizes in the current drop list, compared against the free space of
        /// the destination drive.
        /// </summary>
        private long TotalViewerFileSize = 0;

        /// <summary>
        /// Value read from the AT section of the ini; when it is set and differs from the proxy
        /// topic, the connect URL carries it as token_owner.
        /// </summary>
        private string OwnerTopicID = string.Empty;

        private FileTransferEngine HostFT = null;
#pragma warning disable 0414
        /// <summary>
        /// Chunk size for outgoing files, 51200 bytes; StartFileTransfer also uses it as the
        /// threshold that marks the last, short read.
        /// </summary>
        private int _bufferSize = 51200;

#pragma warning restore 0414

        private byte[] bytes = new byte[1024];

        /// <summary>
        /// Both lists are cleared at the start of each drop list. ExistingItemList holds the host
        /// paths of incoming files that already exist under the destination, which
        /// ItemExistsValidation reports back to the viewer.
        /// </summary>
        private List<string> ReceivedItemList = new List<string>();
        private List<string> ExistingItemList = new List<string>();

        /// <summary>
        /// Decrypts chunks on the branch used when App.connType is neither 2 nor 4; compressTool
        /// compresses outgoing chunks and inflates incoming ones.
        /// </summary>
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        public CompressionHelper compressTool = new CompressionHelper();

        /// <summary>
        /// Keeps the ".rpctemp" name even when RestoreItem switches to a random suffix because an
        /// old temp file could not be deleted.
        /// </summary>
        private string LastTempFilePath = string.Empty;
        /// <summary>
        /// Guards the progress dialog thread: UpdateProgress starts ShowFileCopyRate once, then
        /// sets this, and nothing here clears it again.
        /// </summary>
        public bool bProgressDailog = false;
        /// <summary>
        /// Native progress dialog; ShowFileCopyRate replaces it with a fresh instance on its own
        /// thread before showing it.
        /// </summary>
        private NativeProgressDialog pd = new NativeProgressDialog();

        /// <summary>
        /// Maps each final host path from a drop list to the last-modified text the viewer sent.
        /// RestoreItem looks it up by the resolved path, and Add throws if a list repeats a path.
        /// </summary>
        public Dictionary<string, string> V2HFileLMDArray = new Dictionary<string, string>();
        /// <summary>
        /// Host path of the file being received, also stored in the ResumePath ini section while
        /// the transfer runs and removed afterwards.
        /// </summary>
        public string V2HResumePath = string.Empty;

        /// <summary>
        /// Total bytes announced by the drop command. UpdateProgress divides the cumulative
        /// CurrentBackedUpSize by it, so a zero total throws inside that method's try and skips the
        /// display update.
        /// </summary>
        public long TotalBackupSetSize = 0;
        public long TotalBackupFileCount = 0;
        public long CurrentBackedUpSize = 0;
        #endregion

        #region "Constructor"
        /// <summary>
        /// Connects before the window is shown: InitializeClientSocket runs on the UI thread and
        /// blocks there, polling every 200 ms, until the websocket connects or the 20-second
        /// timeout fires.
        /// </summary>
        public MainWindow()
        {

            RPCHostDnDLog.WriteLogFile("CalvaBex DnD Host : Start.");
            InitializeComponent();
            ShowInTaskbar = false;
            InitializeClientSocket();
        }
        #endregion

        #region "Websocket connection Changes for remote backup"

        //This function starts the websocket connection with the proxy server.
        private void InitializeClientSocket()
        {
            // Passing false only suppresses the reconnect log line; otherwise this is the same
            // path used to reconnect.
            Reconnection(false);
        }

        /// <summary>
        /// This function re-establishes the connection between Host and viewer when the
        /// connection is abruptly closed for any reason.
        /// </summary>
        /// <param name="reconnection">bool value, whether reconnection has been tried earlier or not</param>
        private void Reconnection(bool reconnection = true)
        {
            // The raw socket is shut down and closed only while it is still connected; a null or
            // closed socket is left alone.
            if ((senderSock != null) && senderSock.Connected)
            {
                senderSock.Shutdown(SocketShutdown.Both);
                senderSock.Close();
            }

            // Cleared before each attempt so the timeout callback treats this attempt as
            // unconnected until the wait loop succeeds.
            IsWSConnSuccess = false;
            IniFile pIni = new IniFile("RPCSettings.ini");
            // Two-step lookup: the value stored under Username in the DesktopIconClick section is
            // itself the key that is then read from the AT section.
            string username_key = pIni.Read("Username", "DesktopIconClick");
            OwnerTopicID = pIni.Read(username_key, "AT");
            // Blocks until the connection succeeds or WSFailed is set by the timeout or by an
            // empty proxy topic.
            InitializeClientSocketForWebSocket();

            if (WSFailed == false)
            {
                if (webSockClient != null)
                {
                    if (webSockClient.isConnected)
                    {
                        if (reconnection)
                        {
                            RPCHostDnDLog.WriteLogFile("Reconnecting...");
                        }
                        // Any earlier receive thread is aborted before a new one starts, because
                        // both would call Receive on the same shared socket and split the command
                        // stream between them.
                        if ((ReceiveThread != null) && ReceiveThread.IsAlive)
                        {
                            ReceiveThread.Abort();
                        }
                        ReceiveThread = new Thread(new ThreadStart(ReceiveDataFromWebSocketHost));

                        if (ReceiveThread != null)
                        {
                            ReceiveThread.Start();
                        }
                    }
                    else
                    {
                        if (webSockClient != null)
                        {
                            webSockClient.CloseConnection();
                        }
                        RPCHostDnDLog.WriteLogFile("WEBSOCK: Socket not connected...in Reconnection");
                    }
                }
            }
            else
            {
                // On failure only the cursor is restored; Invoke marshals the change onto the UI
                // thread.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
                }));
            }
        }

        /// <summary>
        /// Wait period for WebSocket to connect with Proxy
        /// </summary>
        /// <param name="state">timer call back object</param>
        private void TimeOutForWS(object state)
        {
            // Runs once on a thread-pool thread 20 seconds after
            // InitializeClientSocketForWebSocket starts waiting, and acts only if the connection
            // has not been confirmed by then.
            if (!IsWSConnSuccess)
            {
                RPCHostDnDLog.WriteLogFile("WebSock Timeout");
                // Set before the Dispatcher call: the UI thread is busy in the wait loop, so that
                // loop must first see this flag and return before the Invoke below can run.
                WSFailed = true;
                try
                {
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                    {
                        DnDCenterProgress.Text = "Temporary issue, try again.";
                        DnDProgress.Text = string.Empty;
                        DnDFile.Text = string.Empty;
                    }));

                    // The message stays up for 15 seconds, then the process ends with exit code 1;
                    // exceptions from the shutdown chain are swallowed.
                    Thread.Sleep(15000);
                    System.Environment.Exit(1);
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception)
                {
                }
                if (webSockClient != null)
                {
                    try
                    {
                        webSockClient.CloseConnection();
                    }
                    catch (Exception)
                    {
                        //already called close
                    }
                }
            }
        }

        //This function attempts to establish a connection with the ProxyServer using the url form web socket.
        private void InitializeClientSocketForWebSocket()
        {
            RPCHostDnDLog.WriteLogFile("Starting WebSocket Connection.");
            string websock_url = string.Empty;
            RPCHostDnDLog.WriteLogFile("proxy: " + App.bestProxy);
            RPCHostDnDLog.WriteLogFile("pt: " + App.proxyTopic);

            // An empty proxy topic ends the attempt at once. connType becomes 2, WSFailed is
            // raised and no client is created, so Reconnection takes its failure branch.
            if (App.proxyTopic == string.Empty)
            {
                App.connType = 2;
                WSFailed = true;
                return;
            }
            else
            {
                RPCHostDnDLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                // The six URLs differ in two ways only. The helpdesk branch adds helpdesk=yes, and
                // token_owner is added only when the proxy topic differs from the host description
                // and OwnerTopicID is set and differs from the topic. machine_id is the escaped
                // host description plus "_ft" plus multipleCount, so "PC 1" with count 2 becomes
                // PC%201_ft2.
                if (App.Productname == "Helpdesk")
                {
                    // helpdesk host version
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&action=start_host_machine&machine_id={1}_ft{2}&auth=true&helpdesk=yes&token={3}", App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&action=start_host_machine&machine_id={1}_ft{2}&auth=true&helpdesk=yes&token={3}", App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                    else
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&token_owner={1}&action=start_host_machine&machine_id={2}_ft{3}&auth=true&helpdesk=yes&token={4}", App.proxyTopic, OwnerTopicID, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                }
                else
                {
                    // CalvaBex Host version
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&action=start_host_machine&machine_id={1}_ft{2}&auth=true&token={3}", App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&action=start_host_machine&machine_id={1}_ft{2}&auth=true&token={3}", App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                    else
                    {
                        websock_url = string.Format("wss://" + App.bestProxy + "/proxy/connect?username={0}&token_owner={1}&action=start_host_machine&machine_id={2}_ft{3}&auth=true&token={4}", App.proxyTopic, OwnerTopicID, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    }
                }
                // Only the part before the last "&token=" is logged, so the token stays out of the
                // log. Every URL built above contains that marker, so LastIndexOf never returns -1
                // here.
                RPCHostDnDLog.WriteLogFile("wss url :[" + websock_url.Substring(0, websock_url.LastIndexOf("&token=")) + "]");

                IniFile pIni = new IniFile("RPCSettings.ini");
                string proxytype = null;
                string pIP = string.Empty, pPort = string.Empty, pUname = string.Empty, pPwd = string.Empty, proxypath = string.Empty;
                proxytype = pIni.Read("proxytype", "Proxy Settings");
                if (proxytype == "1" || proxytype == "2")
                {
                    pIP = pIni.Read("proxyip", "Proxy Settings");
                    pPort = pIni.Read("proxyport", "Proxy Settings");
                    pUname = pIni.Read("username", "Proxy Settings");
                    pPwd = pIni.Read("password", "Proxy Settings");

                    if (pIP != null && pIP != string.Empty)
                    {
                        proxypath = string.Concat("http://", pIP, ":", pPort);
                    }
                }
                // A client that is still connected is reused; a null or disconnected one is
                // rebuilt with the current URL and proxy settings.
                if (webSockClient == null)
                {
                    webSockClient = new RPCWebSocketClient(websock_url, proxypath, pUname, pPwd);
                }
                else if (!webSockClient.isConnected)
                {
                    webSockClient = new RPCWebSocketClient(websock_url, proxypath, pUname, pPwd);
                }
                RPCHostDnDLog.WriteLogFile("Waiting for WebSocket Connection.");
                // One-shot timer: due in 20000 ms with period Timeout.Infinite, so TimeOutForWS
                // runs at most once per attempt.
                Timer timer = new Timer(new TimerCallback(TimeOutForWS), null, 20000, Timeout.Infinite);

                // Polls every 200 ms, about 100 times before the timeout fires, and leaves only
                // when the client connects or WSFailed is raised.
                while (!webSockClient.isConnected)
                {
                    if (WSFailed)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
                // On success the client is registered with the SocketCommunication singleton,
                // which every handler below sends and receives through, and the disconnect handler
                // is attached.
                if (!WSFailed)
                {
                    IsWSConnSuccess = true;
                    SocketCommunication.GetInstance.SetSocketObject(webSockClient);
                    RPCHostDnDLog.WriteLogFile("WebSocket Connection Success.");
                    webSockClient.onDisconnected += new EventHandler(webSockClient_onDisconnected);
                }
            }
        }

        /// <summary>
        /// This function will work as a callback when the websocket connection between the Host and the viewer got disconnected.
        /// </summary>
        /// <param name="sender">The object from which the callback came.</param>
        /// <param name="e">The Callback event</param>
        void webSockClient_onDisconnected(object sender, EventArgs e)
        {
            // The handler detaches itself first so a repeated disconnect event does not run this
            // shutdown sequence a second time.
            webSockClient.onDisconnected -= new EventHandler(webSockClient_onDisconnected);
            if (webSockClient != null)
            {
                try
                {
                    webSockClient.CloseConnection();
                }
                catch (Exception exc)
                {
                    RPCHostDnDLog.WriteLogFile("webSockClient_onDisconnected : Exception :" + exc);
                }
                RPCHostDnDLog.WriteLogFile("WebSock Disconnected.");
                // OnClose closes the client, aborts the receive thread and ends the process; the
                // fallbacks below run only if the process is still alive after it.
                OnClose();               
                Process.GetCurrentProcess().Kill();
            }
            try
            {
                RPCHostDnDLog.WriteLogFile("Application closed.");
                try
                {
                    System.Environment.Exit(0);
                    Application.Current.Shutdown();
                    this.Close();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception exio)
                {
                    RPCHostDnDLog.WriteLogFile("Exception while closing application. [" + exio.ToString() + "]");
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                    {
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                }
            }
            catch (Exception ey)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ WebSock Disconnected, while closing application. [" + ey.ToString() + "]");
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
        }

        /// <summary>
        /// This function constantly receives the events from the viewer over the websocket.
        /// </summary>
        private void ReceiveDataFromWebSocketHost()
        {
            // Runs on ReceiveThread for the life of the connection. Each pass reads one command
            // byte and dispatches it; every case ends with continue, so the loop exits only
            // through the disconnected branch or an exception.
            RPCHostDnDLog.WriteLogFile("WEBSOCK: Receive Data: Start");

            try
            {
                while (webSockClient != null)
                {
                    if (webSockClient.isConnected)
                    {
                        RPCHostDnDLog.WriteLogFile("WEBSOCK: Ready to Receive Data");
                        byte[] backuprequestbyte = new byte[1];
                        // The third argument of -1 is passed only on this command read; the
                        // payload reads in the handlers use the two-argument form.
                        CommonClasses.SocketCommunication.GetInstance.Receive(ref backuprequestbyte, 1, -1);
                        RPCHostDnDLog.WriteLogFile("msg: " + backuprequestbyte[0].ToString());
                        int backuprequestype = backuprequestbyte[0];
                        switch (backuprequestype)
                        {
                            // A drop announcement is a path list followed by one 8-byte total
                            // size. With OS type 5 only the first four bytes count, so a total of
                            // 1,048,576 reads the same either way because its upper bytes are
                            // zero.
                            case RPCConstants.RPC_DD_CMD_DROP:
                                ReceiveFilePathFromViewerForDragAndDrop();

                                byte[] totalFilesLen = new byte[8];
                                CommonClasses.SocketCommunication.GetInstance.Receive(ref totalFilesLen, 8);
                                // Receive takes the buffer by ref and so can replace it; a null
                                // buffer skips the size and returns to the command loop.
                                if (totalFilesLen == null)
                                {
                                    continue;
                                }
                                if (RPC_FT_V_OSTYPE == 5)
                                {
                                    TotalBackupSetSize = BitConverter.ToInt32(totalFilesLen, 0);
                                }
                                else
                                {
                                    TotalBackupSetSize = BitConverter.ToInt64(totalFilesLen, 0);
                                }
                                RPCHostDnDLog.WriteLogFile("Total size recieved from Viewer: " + TotalBackupSetSize);
                                continue;
                            // The stopwatch supplies elapsed time to UpdateProgress while
                            // RestoreItem receives one file.
                            case RPCConstants.RPC_FT_CMD_FULL_BACKUP:
                                {
                                    Stopwatch sw = new Stopwatch();
                                    sw.Start();
                                    RestoreItem(ref sw);
                                    sw.Stop();
                                    continue;
                                }
                            // The resume path is cleared before a host-initiated upload of a path
                            // list.
                            case RPCConstants.RPC_HFT_CMD_BACKUP:
                                V2HResumePath = string.Empty;
                                InitiateBackupFromHost();
                                continue;
                            // Replies with a 4-byte status, 0 for success or -1 when any
                            // viewer-to-host write failed. It then shows the completion text for
                            // 15 seconds and ends the process.
                            case RPCConstants.RPC_FT_CMD_FULL_BACKUP_COMPLETE:
                                {
                                    int FTSuccessful = 0;
                                    if (App.V2HPartialTransferFailure)
                                    {
                                        FTSuccessful = -1;
                                    }
                                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(FTSuccessful), 4);
                                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                                    {
                                        DnDCenterProgress.Text = "File transfer successfully completed.";
                                    }));

                                    Thread.Sleep(15000);

                                    RPCHostDnDLog.WriteLogFile("Backup complete Acknowledgement received");
                                    Application.Current.Shutdown();
                                    Process.GetCurrentProcess().Kill();
                                    continue;
                                }
                            // Reads one path and answers with either that file's data or a skip
                            // code.
                            case RPCConstants.RPC_HFT_CMD_H2VBACKUP:
                                StartH2VBackup();
                                continue;                                

                            // Same reply scheme as the backup-complete case, keyed on
                            // H2VPartialTransferFailure instead.
                            case RPCConstants.RPC_HFT_CMD_FT_END:
                                {
                                    int FTSuccessfulNew = 0;
                                    if (App.H2VPartialTransferFailure)
                                    {
                                        FTSuccessfulNew = -1;
                                    }
                                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(FTSuccessfulNew), 4);
                                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                                    {
                                        DnDCenterProgress.Text = "File transfer successfully completed.";
                                    }));
                                    Thread.Sleep(15000);
                                    // In drag-and-drop or copy-paste mode the process ends here;
                                    // in any other mode the block below ends it the same way.
                                    if (App.isDragAndDrop || App.bCopyPaste)
                                    {
                                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                                        {
                                            Application.Current.Shutdown();
                                            Process.GetCurrentProcess().Kill();
                                        }));
                                    }

                                    V2HResumePath = string.Empty;
                                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                                    {
                                        Application.Current.Shutdown();
                                        Process.GetCurrentProcess().Kill();
                                    }));
                                    continue;
                                }
                            case RPCConstants.RPC_FT_CMD_PROTOCOL:
                                ProtocolCheck();
                                continue;
                            case RPCConstants.RPC_FT_CMD_OSTYPE:
                                ReadAndSendOSType();
                                continue;
                            case RPCConstants.RPC_DD_CMD_DROP_FOLDER:
                                CreateNewRemoteFolderForDragAndDrop();
                                continue;                           

                            // This marker carries no payload; only the command byte is consumed.
                            case RPCConstants.RPC_FT_CMD_LOOP_COMPLETE:
                                RPCHostDnDLog.WriteLogFile("end of a loop - added for cross platform");
                                continue;
                            // Unknown bytes are logged and skipped. Nothing after them is read, so
                            // the next byte is taken as the next command.
                            default:
                                RPCHostDnDLog.WriteLogFile("Unknown message type " + backuprequestbyte[0]);
                                continue;
                        }
                    }
                    else
                    {
                        // When the client reports itself disconnected, it is closed and the loop
                        // ends, which ends this thread.
                        if (webSockClient != null)
                        {
                            webSockClient.CloseConnection();
                        }
                        break;
                    }
                }
            }
            catch (SocketException e)
            {
                // Socket errors close the client. The application is shut down only in
                // drag-and-drop or copy-paste mode; otherwise only this thread ends.
                if (webSockClient != null)
                {
                    if (webSockClient != null)
                    {
                        webSockClient.CloseConnection();
                    }
                }
                RPCHostDnDLog.WriteLogFile("exception: " + e.ToString());

                if (App.isDragAndDrop)
                {
                    RPCHostDnDLog.WriteLogFile("Closing FT for drag and drop");
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                    {
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                }                
                if (App.bCopyPaste)
                {
                    RPCHostDnDLog.WriteLogFile("Closing FT for copy and paste");
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                    {
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                }
            }
            catch (Exception e)
            {
                // RestoreItem throws UnauthorizedAccessException with a message containing
                // "denied" for a target outside the destination, and it lands here: the user sees
                // an access-denied box, then the process ends. Any other exception also ends the
                // process after logging.
                if (e.Message.ToString().Contains("denied"))
                {
                    MessageBox.Show("Access is denied.", "Error Copying File or Folder", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                    {
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                }

                RPCHostDnDLog.WriteLogFile("EXCEPTION : WebSocketHost :" + e.ToString());
                RPCHostDnDLog.WriteLogFile("ERROR: Waiting for Reconnection");
                Process.GetCurrentProcess().Kill();
                Application.Current.Shutdown();
            }
            
        }
        

        /// <summary>
        /// This function initaites the backup from host
        /// </summary>
        public void StartH2VBackup()
        {
            // Reads a 4-byte length, then that many UTF-8 bytes of path. A zero length makes the
            // last-byte log line index -1 and throw, and the receive loop's general catch then
            // ends the process.
            byte[] fileLength = new byte[4];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref fileLength, 4);
            int size = BitConverter.ToInt32(fileLength, 0);
            byte[] filecontents = new byte[size];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref filecontents, size);
            string path = System.Text.Encoding.UTF8.GetString(filecontents, 0, size);
            path = WindowsPath(path);
            RPCHostDnDLog.WriteLogFile("StartH2VBackup - length needed: " + size + ", Length received: " + fileLength.Length);
            RPCHostDnDLog.WriteLogFile("StartH2VBackup - Last Byte: " + filecontents[size - 1]);
            RPCHostDnDLog.WriteLogFile("StartH2VBackup - Received Filepath: [" + path.ToString() + "]");

            // A folder path is answered with the skip code instead of file data.
            if (Directory.Exists(path))
            {
                CommonClasses.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPCConstants.RPC_HFT_CMD_H2VSKIP_DELETED), 4);
            }
            else
            {
                upload_file(path);
            }
        }
        /// <summary>
        /// This function uploads the file when received from viewer
        /// </summary>
        public void upload_file(string strPath)
        {
            try
            {
                // Sends exactly one 4-byte reply first: the integer 22 before the file stream when
                // the file exists, or the skip code when it is gone. Exceptions are only logged,
                // so the command loop carries on.
                if (File.Exists(strPath))
                {
                    CommonClasses.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(22), 4);
                    Stopwatch uploadSw = new Stopwatch();
                    uploadSw.Start();
                    StartFileTransfer(strPath, ref uploadSw);
                    uploadSw.Stop();
                }
                else
                {
                    CommonClasses.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPCConstants.RPC_HFT_CMD_H2VSKIP_DELETED), 4);
                    RPCHostDnDLog.WriteLogFile("FilePath " + strPath + " doesn't exist anymore.");
                }
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception : upload_file : " + exp);
            }
        }
        /// <summary>
        /// This function prepares the file for transfer and starts the uploading of file
        /// </summary>
        /// <param name="strSourceFilePath">The path of the file.</param>
        /// <param name="stopwatch"></param>
        private void StartFileTransfer(string strSourceFilePath, ref Stopwatch stopwatch)
        {
            // Wire format: an 8-byte file length, then per chunk a 4-byte raw length, a 4-byte
            // compressed length (0 when sent raw) and the payload, and finally a 4-byte zero. A
            // file whose first read yields nothing sends only an 8-byte zero length.
            int fileChunkLen = 0;
            bool exclude = false;
            string extn = Path.GetExtension(strSourceFilePath);
            // Matches the extension plus a trailing bar against EXCLUDE_EXTN, so entries there are
            // bar-terminated; matching types skip compression. A file with no extension tests the
            // bare "|".
            exclude = RPCConstants.EXCLUDE_EXTN.Contains(extn + "|");
            FileInfo fileInfo = new FileInfo(strSourceFilePath);

            //GET FILE SIZE
            long fileLength = fileInfo.Length;
            // Counted into the session total before any byte is sent, even if reading fails later.
            TotalSizeForthisSession += fileLength;

            string fileCreationTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            byte[] lenFile = BitConverter.GetBytes(fileLength);
            byte[] lenFileCreationTime = BitConverter.GetBytes(Encoding.UTF8.GetBytes(fileCreationTime).Length);

            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                FileStream fileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The first buffer is never larger than the file. A 1000-byte file gets a
                // 1000-byte buffer and ends after one chunk, while anything of 51200 bytes or more
                // gets the full chunk size.
                long bufferSizeToSend = Math.Min(_bufferSize, fileStream.Length);
                byte[] buffer = new byte[bufferSizeToSend];
                int readbytes = 0;
                try { readbytes = fileStream.Read(buffer, 0, Convert.ToInt32(bufferSizeToSend)); }
                catch (Exception) { readbytes = 0; }

                // Empty or unreadable files are sent as an 8-byte zero length, with no chunks and
                // no terminator.
                if (readbytes == 0)
                {
                    long _bufferLength = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_bufferLength), 8);
                    fileStream.Dispose();
                    return;
                }

                SocketCommunication.GetInstance.Send(lenFile, 8);
                while (readbytes > 0)
                {
                    // After every 100 chunks, about 5,120,000 bytes, connType 2 or 4 pauses 50 ms
                    // before the next send.
                    if (fileChunkLen >= 100)
                    {
                        fileChunkLen = 0;
                        //if connection is websocket start of proxy, we needed to pause for sometime
                        if (App.connType == 2 || App.connType == 4)
                        {
                            Thread.Sleep(50);
                        }
                    }

                    if (!exclude)
                    {
                        RPCHostDnDLog.WriteLogFile("SendChunkForProcessing");
                        SendChunkForProcessing(buffer, buffer.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(buffer, buffer.Length);
                        RPCHostDnDLog.WriteLogFile("SendChunkForProcessingWithoutCompression");
                    }
                    fileChunkLen += 1;

                    // A full read continues the loop and a short read is the last. Trace for
                    // 120,000 bytes: a 51,200-byte chunk is sent; the next read of 51,200 goes
                    // around the loop and is sent; the next read of 17,600 is copied to a
                    // right-sized array and sent, and the loop ends. 51,200 + 51,200 + 17,600 =
                    // 120,000.
                    if (readbytes < _bufferSize)
                    {
                        RPCHostDnDLog.WriteLogFile("Exiting before second loop as file size [" + readbytes.ToString() + " B] is less than 30KB ");
                        break;
                    }
                    try { readbytes = fileStream.Read(buffer, 0, _bufferSize); }
                    catch (Exception) { readbytes = 0; break; }

                    // The short tail is copied because buffer still holds bytes from the previous
                    // read beyond readbytes, and the chunk length sent is taken from the array
                    // length.
                    if (readbytes < _bufferSize && readbytes > 0)
                    {
                        byte[] buffer2 = new byte[readbytes];
                        for (int indx = 0; indx < readbytes; indx++)
                        {
                            buffer2[indx] = buffer[indx];
                        }

                        if (!exclude)
                        {
                            SendChunkForProcessing(buffer2, buffer2.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(buffer2, buffer2.Length);
                        }
                        fileChunkLen += 1;
                        break;
                    }
                    // Reached only after a full-size read, so progress advances 51,200 bytes per
                    // step and is shown as sending.
                    UpdateProgress(strSourceFilePath, buffer.Length, TotalBackupSetSize, stopwatch.Elapsed, false);
                }//END-WHILE-LOOP
                fileStream.Dispose();
                if (App.connType == 2 || App.connType == 4)
                {
                    if (fileChunkLen > 100)
                    {
                        Thread.Sleep(10);
                    }
                }
                // The ini total is updated before the 4-byte zero that tells the viewer the file
                // is complete.
                UpdateFTSizeInIni();
                byte[] termination = BitConverter.GetBytes(0);//FILE TERMINATION CHECK
                SocketCommunication.GetInstance.Send(termination, 4);
            }//END-TRY
            catch (UnauthorizedAccessException e)
            {
                // Marks a partial failure and sends an 8-byte zero length. An access-denied
                // message also closes the link and shows a box before the process ends.
                App.H2VPartialTransferFailure = true;
                long _bufferLength = 0;

                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_bufferLength), 8);
                if (e.Message.ToString().Contains("denied"))
                {
                    if (webSockClient != null)
                        webSockClient.CloseConnection();

                    MessageBox.Show("Access is denied.", "Error Copying File or Folder", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }

                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
            catch (System.IO.IOException)
            {
                // Other I/O errors send an 8-byte zero length and return, leaving the command loop
                // running.
                App.H2VPartialTransferFailure = true;
                long bufferLenZero = 0;
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bufferLenZero), 8);
            }
        }

        /// <summary>
        /// This fucntion initiates the compression of the buffered chunk and transfers it to the viewer side.
        /// </summary>
        /// <param name="fileContents">The chunk content in bytes.</param>
        /// <param name="dataLength">The size of the chunk</param>
        public void SendChunkForProcessing(byte[] fileContents, long dataLength)
        {
            // The raw chunk length goes first so the receiver knows the inflated size; the
            // compressed length and bytes follow.
            byte[] lenBackupSetChunk = new byte[4];
            lenBackupSetChunk = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(lenBackupSetChunk, 4);

            byte[] compressedContents = compressTool.compressData(fileContents);
            int compressedContentsLength = compressedContents.Length;
            byte[] lenCompressedContents = BitConverter.GetBytes(compressedContentsLength);
            SocketCommunication.GetInstance.Send(lenCompressedContents, 4);
            SocketCommunication.GetInstance.Send(compressedContents, compressedContentsLength);
        }
        /// <summary>
        /// This fucntion sends the chunk without compression, used for file extensions that are already compressed.
        /// </summary>
        /// <param name="fileContents"></param>
        /// <param name="dataLength"></param>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
        {
            // Mirrors SendChunkForProcessing but sends 0 as the compressed length. RestoreItem
            // treats a value below 1 there as raw data and reads as many bytes as the first field
            // gave.
            int contentsLength = fileContents.Length;
            byte[] lenContents = BitConverter.GetBytes(contentsLength);
            SocketCommunication.GetInstance.Send(lenContents, 4);
            byte[] lenCompressedContents = BitConverter.GetBytes(0);
            SocketCommunication.GetInstance.Send(lenCompressedContents, 4);
            SocketCommunication.GetInstance.Send(fileContents, contentsLength);
        }

        /// <summary>
        /// This function updates the amount of file data that has been transmitted to the viewer so far
        /// </summary>
        private void UpdateFTSizeInIni()
        {
            // Adds the stored FTFileSize to the session total and writes the sum back, changing
            // the field in place: a stored 100 with a session total of 50 writes 150 and leaves
            // the field at 150. A non-numeric stored value makes Convert.ToInt64 throw.
            long oldsize = 0;
            IniFile pIni = new IniFile("RPCSettings.ini");
            string name = pIni.Read("FTFileSize", "General Settings");
            if (!string.IsNullOrEmpty(name))
            {
                oldsize = Convert.ToInt64(name);
            }
            TotalSizeForthisSession += oldsize;
            pIni.Write("FTFileSize", TotalSizeForthisSession.ToString(), "General Settings");
        }

        /// <summary>
        /// This function initaites the backup from host
        /// </summary>        
        private void InitiateBackupFromHost()
        {
            try
            {
                // Collects length-prefixed UTF-8 paths until a length of zero or less arrives; -5
                // and every other non-positive length end the list the same way.
                CArchiveList archiveList = new CArchiveList();
                while (1 == 1) 
                {
                    byte[] len = new byte[4];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref len, 4);
                    int fileLen = BitConverter.ToInt32(len, 0);
                    RPCHostDnDLog.WriteLogFile("length needed: " + fileLen);
                    if (fileLen > 0)
                    {
                        byte[] filecontents = new byte[fileLen];
                        CommonClasses.SocketCommunication.GetInstance.Receive(ref filecontents, fileLen);
                        RPCHostDnDLog.WriteLogFile("length needed: " + fileLen + ", Length received: " + filecontents.Length);
                        RPCHostDnDLog.WriteLogFile("Last Byte: " + filecontents[fileLen - 1]);
                        string path = System.Text.Encoding.UTF8.GetString(filecontents, 0, fileLen);
                        path = WindowsPath(path);
                        RPCHostDnDLog.WriteLogFile("received Filepath [" + path + "]");

                        archiveList.add(path);
                    }
                    else if (fileLen == -5)
                        break;
                    else
                        break;
                }
                // The collected list goes to a FileTransferEngine built with this window.
                // Exceptions are only logged, so the command loop goes on.
                HostFT = new FileTransferEngine(this);
                HostFT.DoUpload(archiveList, senderSock);
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ InitiatebackupFromHost [" + exp.ToString() + "]");
            }
        }
        /// <summary>
        /// This function creates a random letter string while creating .rpctemp files
        /// </summary>
        /// <returns></returns>
        private string RandomString()
        {
            try
            {
                // Builds six letters: i runs from 1 to 6, and floor(26 × NextDouble() + 65) lies
                // in 65 to 90, the codes of A to Z, lowercased at the end. On an exception
                // "rpctemp1" is returned.
                StringBuilder strB = new StringBuilder();
                Random random = new Random();
                char ch;
                for (int i = 1; i < 7; i++)
                {
                    ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    strB.Append(ch);
                }
                return strB.ToString().ToLower();
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception while creating random string [" + exp.ToString() + "]");
                return "rpctemp1";
            }
        }
        /// <summary>
        /// This function changes the filepath according to Win OS
        /// </summary>
        /// <param name="filepath">The input path.</param>
        /// <returns>The modified windows compatible path.</returns>
        public string WindowsPath(string filepath)
        {
            // Converts viewer paths to drive form. When a forward slash is present, backslashes
            // and colons are removed first, slashes become backslashes, leading ones are trimmed,
            // and a colon goes before the first backslash: "/C/Users/a.txt" becomes
            // "C:\Users\a.txt". A lone letter such as "D" becomes "D:", a path that already has a
            // colon is kept, and "/" ends as "\" unchanged.
            if (filepath.Contains('/'))
            {
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }
            filepath = filepath.Replace('/', '\\');
            if (filepath != @"\")
            {
                filepath = filepath.TrimStart('\\');
                if (!filepath.Contains(':'))
                {
                    int indexOfChar = filepath.IndexOf('\\');
                    if (indexOfChar != -1)
                    {
                        filepath = filepath.Insert(indexOfChar, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                    }
                }
            }
            return filepath;
        }
        /// <summary>
        /// This function checks whether the given path resolves to a location inside the host destination folder.
        /// </summary>
        /// <param name="candidatePath">The path to check.</param>
        /// <returns>True if the resolved path lies within the host destination folder.</returns>
        private bool IsUnderHostDestination(string candidatePath)
        {
            try
            {
                // The base gets one trailing backslash so that "C:\Dest" does not prefix-match
                // "C:\Destination\x". GetFullPath resolves ".." segments before comparing, so
                // "C:\Dest\..\x" becomes "C:\x" and fails. The comparison ignores case, and any
                // exception from path resolution yields false.
                string basePath = Path.GetFullPath(HostDestination.TrimEnd('\\') + "\\");
                string targetPath = Path.GetFullPath(candidatePath);
                return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// This function confirms protocol match between the host <-> viewer
        /// </summary>
        private void ProtocolCheck()
        {
            // Reads a 4-byte protocol code and answers with a 4-byte result. Code 1 and codes 2
            // and 4 are accepted with reply 1, differing only in ISViewerMAC and, for 2, turning
            // off CheckForInsufficientSpace. Any other code gets 0, a 15-second wait, an error
            // text and a shutdown.
            byte[] matchResult = new byte[4];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref matchResult, 4);
            int macFile = BitConverter.ToInt32(matchResult, 0);

            byte[] result;
            if (macFile == 1)
            {
                int matchRe = 1;
                result = new byte[4];
                result = BitConverter.GetBytes(matchRe);
                CommonClasses.SocketCommunication.GetInstance.Send(result, 4);
                RPCHostDnDLog.WriteLogFile("protocol Matched");
                App.ISViewerMAC = false;
            }
            else if (macFile == 2 || macFile == 4)
            {
                if (macFile == 2)
                {
                    App.CheckForInsufficientSpace = false;
                }
                byte[] matchmac = BitConverter.GetBytes(1);
                CommonClasses.SocketCommunication.GetInstance.Send(matchmac, 4);
                RPCHostDnDLog.WriteLogFile("protocol Matched - MAC");
                App.ISViewerMAC = true;
            }
            else
            {
                byte[] matchMismatch = BitConverter.GetBytes(0);
                CommonClasses.SocketCommunication.GetInstance.Send(matchMismatch, 4);
                RPCHostDnDLog.WriteLogFile("Protocol Mismatch");
                Thread.Sleep(15000);
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                {
                    DnDCenterProgress.Text = "Temporary issue, try again.";
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                }));
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
        }

        /// <summary>
        /// This function gets the OS type of viewer and sents the OS type of host at the very start of backup/restore
        /// </summary>
        private void ReadAndSendOSType()
        {
            // Reads one byte of viewer OS type, which later decides how 8-byte size fields are
            // parsed, then replies with one byte for the host type.
            byte[] type = new byte[1];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref type, 1);
            RPC_FT_V_OSTYPE = type[0];

            CommonClasses.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPC_FT_H_OSTYPE), 1);

            RPCHostDnDLog.WriteLogFile("Send OS type");
        }
        #endregion

        #region "Drag and drop"
        /// <summary>
        /// This function receives the path of the source origin of the file for restoration
        /// </summary>
        private void ReceiveFilePathFromViewerForDragAndDrop()
        {
            // Resets per-drop state, then reads the viewer source root and a list of entries, each
            // a path, an 8-byte size and a last-modified string. It finally replies with the
            // already-existing items, an end marker and a one-byte free-space verdict.
            IniFile pIni = new IniFile("RPCSettings.ini");
            TotalViewerFileSize = 0;
            ExistingItemList.Clear();
            ReceivedItemList.Clear();

            byte[] sourceFileLength = new byte[4];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref sourceFileLength, 4);
            int sourceSize = BitConverter.ToInt32(sourceFileLength, 0);
            RPCHostDnDLog.WriteLogFile("source len: " + sourceSize);
            byte[] sourceContents = new byte[sourceSize];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref sourceContents, sourceSize);
            ViewerSource = System.Text.Encoding.UTF8.GetString(sourceContents, 0, sourceSize);
            ViewerSource = WindowsPath(ViewerSource);
            RPCHostDnDLog.WriteLogFile("source path: " + ViewerSource);

            // Destination fallback order: the clicked folder, then DropDestPath, then
            // PasteDestPath from the ini, then the Desktop. The text "<not a directory>" counts as
            // empty at each step.
            string tempPath = App.destClickPath;
            if (string.IsNullOrEmpty(tempPath) || tempPath == "<not a directory>")
            {
                tempPath = pIni.Read("DropDestPath", "General Settings");
            }
            if (string.IsNullOrEmpty(tempPath) || tempPath == "<not a directory>")
            {
                tempPath = pIni.Read("PasteDestPath", "General Settings");
            }
            if (string.IsNullOrEmpty(tempPath) || tempPath == "<not a directory>")
            {
                tempPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            if (!tempPath.EndsWith("\\"))
            {
                tempPath = tempPath + "\\";
            }

            RPCHostDnDLog.WriteLogFile("Paste Tentaive Dest Path: " + tempPath);

            const string syPath = @"system32\config\systemprofile";
            if (tempPath.Contains(syPath))
            {
                int tpLen = tempPath.Length;
                int iIndex = tempPath.LastIndexOf("systemprofile") + 13;
                string remainLink = tempPath.Substring(iIndex);
                HostDestination = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                int dIndex = HostDestination.LastIndexOf("\\");
                tempPath = HostDestination.Substring(0, dIndex) + remainLink;
                RPCHostDnDLog.WriteLogFile("Paste Tentaive Dest Path for Desktop: " + tempPath);
            }

            // Backslashes are trimmed from both ends. If the result is not an existing directory,
            // the path is emptied; the retry with only the end trimmed applies only when a file of
            // that name exists.
            HostDestination = tempPath;
            HostDestination = HostDestination.Trim().TrimEnd('\\').TrimStart('\\');
            if (!string.IsNullOrEmpty(HostDestination.Trim()))
            {
                if (!Directory.Exists(HostDestination.Trim()))
                {
                    if (File.Exists(HostDestination.Trim()))
                    {
                        HostDestination = tempPath.TrimEnd('\\');
                        if (!Directory.Exists(HostDestination.Trim()))
                        {
                            HostDestination = "";
                        }
                    }
                    else
                    {
                        HostDestination = "";
                    }
                }
            }
            RPCHostDnDLog.WriteLogFile("destination path: " + HostDestination);

            // Reads entries until a length of 0 or -5. Each entry must be read in full, including
            // its size and last-modified text, or every field after it would be misread.
            while (1 == 1)
            {
                byte[] len = new byte[4];
                CommonClasses.SocketCommunication.GetInstance.Receive(ref len, 4);
                int fileLen = BitConverter.ToInt32(len, 0);
                if (fileLen == 0 || fileLen == -5)
                {
                    break;
                }
                else
                {
                    byte[] filecontents = new byte[fileLen];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref filecontents, fileLen);
                    string path = System.Text.Encoding.UTF8.GetString(filecontents, 0, fileLen);
                    path = WindowsPath(path);

                    // Relies on each path starting with the source root. Root "C:\src" and entry
                    // "C:\src\a\b.txt" leave "\a\b.txt", trimmed to "a\b.txt" and joined to
                    // "D:\dst" as "D:\dst\a\b.txt". A path shorter than the root throws.
                    string leafPath = path.Substring(ViewerSource.Length);

                    string finaldest = string.Empty;
                    if (leafPath.StartsWith("\\"))
                    {
                        leafPath = leafPath.TrimStart('\\');
                    }
                    if (HostDestination.EndsWith("\\"))
                    {
                        finaldest = HostDestination + leafPath;
                    }
                    else
                    {
                        finaldest = HostDestination + "\\" + leafPath;
                    }
                    path = finaldest;

                    string tempFilePath = string.Empty;
                    // Entries ending in a backslash are folders and are not checked for an
                    // existing copy.
                    if (!path.EndsWith("\\"))
                    {
                        tempFilePath = path;
                        // Only the copy used for the existence test is stripped of control and
                        // reserved characters; the list entry and the last-modified key keep the
                        // unstripped path.
                        if (tempFilePath.Contains("\a") || tempFilePath.Contains("\b")
                            || tempFilePath.Contains("\f") || tempFilePath.Contains("\n")
                            || tempFilePath.Contains("\r") || tempFilePath.Contains("\t")
                            || tempFilePath.Contains("\v") || tempFilePath.Contains("\0")
                            || tempFilePath.Contains("/") || tempFilePath.Contains("*")
                            || tempFilePath.Contains("?") || tempFilePath.Contains("\"")
                            || tempFilePath.Contains("<") || tempFilePath.Contains(">") || tempFilePath.Contains("|"))
                        {
                            tempFilePath = tempFilePath.Replace("\a", "").Replace("\b", "").
                                Replace("\f", "").Replace("\n", "").
                                Replace("\r", "").Replace("\t", "").
                                Replace("\v", "").Replace("\0", "").Replace("*", "").
                                Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
                        }
                        // A file counts as existing only when it also lies inside the destination
                        // according to IsUnderHostDestination.
                        if (File.Exists(tempFilePath) && IsUnderHostDestination(tempFilePath))
                        {
                            ExistingItemList.Add(path);
                        }
                    }
                    ReceivedItemList.Add(path);

                    // The per-entry size is read as 32-bit for OS type 5, like the drop total, and
                    // summed for the free-space check.
                    byte[] totalFilesLen = new byte[8];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref totalFilesLen, 8);
                    if (totalFilesLen == null)
                    {
                        RPCHostDnDLog.WriteLogFile("size of file is null");
                    }
                    long fileSize = 0;
                    if (RPC_FT_V_OSTYPE == 5)
                    {
                        fileSize = BitConverter.ToInt32(totalFilesLen, 0);
                    }
                    else
                    {
                        fileSize = BitConverter.ToInt64(totalFilesLen, 0);
                    }
                    TotalViewerFileSize += fileSize;

                    //GETTING LMD  
                    byte[] lmdFileArrLenArr = new byte[4];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref lmdFileArrLenArr, 4);
                    if (lmdFileArrLenArr == null)
                    {
                        RPCHostDnDLog.WriteLogFile("lmdFileArrLenArr is null");
                    }
                    int lmdFileArrLen = BitConverter.ToInt32(lmdFileArrLenArr, 0);
                    byte[] lmdFileArr = new byte[lmdFileArrLen];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref lmdFileArr, lmdFileArrLen);
                    if (lmdFileArr == null)
                    {
                        RPCHostDnDLog.WriteLogFile("lmdFileArr is null");
                    }
                    string lmdFile = System.Text.Encoding.UTF8.GetString(lmdFileArr, 0, lmdFileArrLen);
                    // Keyed by the same final host path that RestoreItem computes later. A
                    // repeated path makes Add throw, and the receive loop's general catch then
                    // ends the process.
                    V2HFileLMDArray.Add(path, lmdFile);
                }
            }
            // ItemExistsValidation always returns true, so the end marker and the free-space byte
            // are always sent after the existing-item list.
            if (ItemExistsValidation())
            {
                CommonClasses.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPCConstants.RPC_FT_CMD_UPLOAD_ACK_END), 4);
                string drive = string.Empty;
                try
                {
                    // The drive is the first segment of the destination, for example "D:" from
                    // "D:\dst". The reply byte is 1 when its free space exceeds the summed sizes
                    // and 0 otherwise, including when the destination is empty and DriveInfo
                    // throws.
                    DriveInfo drive1 = new DriveInfo(HostDestination.TrimStart('\\').Split('\\')[0]);
                    if (drive1.AvailableFreeSpace > TotalViewerFileSize)
                    {
                        byte[] availableSpaceStatus = new byte[1];
                        availableSpaceStatus[0] = 1;
                        CommonClasses.SocketCommunication.GetInstance.Send(availableSpaceStatus, 1);
                    }
                    else
                    {
                        byte[] errorMessageByte = new byte[1];
                        errorMessageByte[0] = 0;
                        CommonClasses.SocketCommunication.GetInstance.Send(errorMessageByte, 1);
                    }
                }
                catch (Exception e)
                {
                    RPCHostDnDLog.WriteLogFile("Exception getting Initial drive data " + e.Message);
                    byte[] errorMessageByte = new byte[1];
                    errorMessageByte[0] = 0;
                    CommonClasses.SocketCommunication.GetInstance.Send(errorMessageByte, 1);
                }
            }

            RPCHostDnDLog.WriteLogFile("Completeed ReceiveFilePathFromViewerForDragAndDrop");
        }

        /// <summary>
        /// This function initaites the validation of the file items at the host side while drag and drop is in progress.
        /// </summary>
        /// <returns></returns>
        private bool ItemExistsValidation()
        {
            // Reports existing files back in viewer terms: a marker, then for each item a viewer
            // path, an 8-byte size and a last-modified string, then a 4-byte zero. status is never
            // changed from true.
            bool status = true; int j = 0;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPCConstants.RPC_FT_CMD_UPLOAD_ACK_ALREADY_EXISTS), 4);
            foreach (string oPath in ExistingItemList)
            {
                // After every 100 items, connType 2 or 4 pauses 20 ms.
                if (j >= 100)
                {
                    j = 0;
                    if (App.connType == 2 || App.connType == 4)
                    {
                        Thread.Sleep(20);
                    }
                }
                // Undoes the mapping done on receipt. With destination "D:\dst", "D:\dst\a\b.txt"
                // drops the destination and one separator to give "a\b.txt", which is joined to
                // the source root as "C:\src\a\b.txt".
                string fileName = oPath.Substring(HostDestination.Length + 1);
                string sPath = string.Empty;
                if (fileName.StartsWith("\\"))
                {
                    fileName = fileName.TrimStart('\\');
                }
                if (ViewerSource.EndsWith("\\"))
                {
                    sPath = ViewerSource + fileName;
                }
                else
                {
                    sPath = ViewerSource + "\\" + fileName;
                }

                byte[] sendPath = Encoding.UTF8.GetBytes(sPath);
                int sendPathLength = sendPath.Length;
                byte[] sendPathLengthByte = BitConverter.GetBytes(sendPathLength);
                SocketCommunication.GetInstance.Send(sendPathLengthByte, 4);
                SocketCommunication.GetInstance.Send(sendPath, sendPathLength);

                // Files send their length and their last-write time as MM/dd/yyyy HH:mm:ss in the
                // invariant culture, 19 bytes; folders send size 0 and the text "0".
                if (!Directory.Exists(oPath))
                {
                    FileInfo fi = new FileInfo(oPath);
                    long fileLength = fi.Length;
                    string lastModifiedTime = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    byte[] lenFile = BitConverter.GetBytes(fileLength);
                    byte[] lmdAsByte = Encoding.UTF8.GetBytes(lastModifiedTime);
                    int lmdLength = lmdAsByte.Length;
                    byte[] lenLMD = BitConverter.GetBytes(lmdLength);

                    SocketCommunication.GetInstance.Send(lenFile, 8);
                    SocketCommunication.GetInstance.Send(lenLMD, 4);
                    SocketCommunication.GetInstance.Send(lmdAsByte, lmdLength);
                }
                else
                {
                    RPCHostDnDLog.WriteLogFile("Folder Path - existing List!!");
                    long fileLength = 0;
                    string lastModifiedTime = "0";
                    byte[] lenFile = BitConverter.GetBytes(fileLength);
                    byte[] lmdAsByte = Encoding.UTF8.GetBytes(lastModifiedTime);
                    int lmdLength = lmdAsByte.Length;
                    byte[] lenLMD = BitConverter.GetBytes(lmdLength);
                    SocketCommunication.GetInstance.Send(lenFile, 8);
                    SocketCommunication.GetInstance.Send(lenLMD, 4);
                    SocketCommunication.GetInstance.Send(lmdAsByte, lmdLength);
                }

                j++;
            }
            int itemlessthan100 = 0;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(itemlessthan100), 4);
            return status;
        }
        /// <summary>
        /// This function starts the restore process on the Host.
        /// </summary>
        /// <param name="stopwatch"></param>
        private void RestoreItem(ref Stopwatch stopwatch)
        {
            // Receives one file: a path, an 8-byte size, then chunks until a length below 1,
            // written into a temporary file that replaces the target at the end. A path length
            // below 1 returns before any further reads.
            if (App.isDragAndDrop)
            {
                RPCHostDnDLog.WriteLogFile("Restore begins");
            }
            if (App.bCopyPaste)
            {
                RPCHostDnDLog.WriteLogFile("Paste Operation begins");
            }
            byte[] pathLen = new byte[4];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref pathLen, 4);
            int receiveLen = BitConverter.ToInt32(pathLen, 0);
            if (receiveLen < 1)
                return;
            byte[] pathb = new byte[receiveLen];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref pathb, receiveLen);
            string path = System.Text.Encoding.UTF8.GetString(pathb, 0, receiveLen);
            
            if (App.isDragAndDrop)
            {
                RPCHostDnDLog.WriteLogFile("Path received: " + path);
            }
            if (App.bCopyPaste)
            {
                RPCHostDnDLog.WriteLogFile("Path received for Paste: " + path);
            }
            path = WindowsPath(path);
            // In drag-and-drop and copy-paste modes the viewer root is cut from the path and the
            // rest joined to HostDestination. This is the same mapping used when the list arrived,
            // so the last-modified lookup below finds the entry.
            if (App.isDragAndDrop || App.bCopyPaste)
            {
                string trimDestName = path.Substring(ViewerSource.Length);
                if (trimDestName.StartsWith("\\"))
                {
                    trimDestName = trimDestName.TrimStart('\\');
                }
                if (HostDestination.EndsWith("\\"))
                {
                    path = HostDestination + trimDestName;
                }
                else
                {
                    path = HostDestination + "\\" + trimDestName;
                }
            }
            if (App.isDragAndDrop || App.bCopyPaste)
            {
                RPCHostDnDLog.WriteLogFile("Restore for file path: " + path);
            }
            // The target is recorded in the ResumePath ini section before any data arrives. The
            // end of this method removes the key, and ShowFileCopyRate reads it for the dialog
            // text.
            V2HResumePath = path;
            IniFile pIni = new IniFile("RPCSettings.ini");
            pIni.Write(App.username + App.hostdesc, V2HResumePath, "ResumePath");
            // Control and reserved characters are removed from the target before any file
            // operation.
            if (path.Contains("\a") || path.Contains("\b")
                            || path.Contains("\f") || path.Contains("\n")
                            || path.Contains("\r") || path.Contains("\t")
                            || path.Contains("\v") || path.Contains("\0")
                            || path.Contains("/") || path.Contains("*")
                            || path.Contains("?") || path.Contains("\"")
                            || path.Contains("<") || path.Contains(">") || path.Contains("|"))
            {
                path = path.Replace("\a", "").Replace("\b", "").
                    Replace("\f", "").Replace("\n", "").
                    Replace("\r", "").Replace("\t", "").
                    Replace("\v", "").Replace("\0", "").Replace("*", "").
                    Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
            }
            // In the two remapping modes, a target outside the destination raises an access-denied
            // exception before any file is touched, which the receive loop turns into a message
            // box and a shutdown.
            if ((App.isDragAndDrop || App.bCopyPaste) && !IsUnderHostDestination(path))
            {
                throw new UnauthorizedAccessException("Access to the path '" + path + "' is denied.");
            }
            RPCHostDnDLog.WriteLogFile("Transferring file " + path);
            try
            {
                // Creates the parent folder when the target does not exist yet. Failures are only
                // logged, so the temp file creation below may throw instead.
                FileInfo fiApp = new FileInfo(path);
                if (fiApp.Exists == false)
                {
                    Directory.CreateDirectory(fiApp.Directory.FullName);
                }
            }
            catch (Exception e)
            {
                RPCHostDnDLog.WriteLogFile("Couldnot check for folder at" + path + "\n e: " + e.Message.ToString());
            }
            // Data is written to "<target>.rpctemp" first. A leftover temp file is deleted; if
            // that fails, a name with a random six-letter suffix such as "a.txt.qwerty" is used.
            string tmpFilePath = LastTempFilePath = path + ".rpctemp";
            if (File.Exists(tmpFilePath))
            {
                try
                {
                    File.SetAttributes(tmpFilePath, FileAttributes.Normal);
                    File.Delete(tmpFilePath);
                }
                catch (Exception e)
                {
                    tmpFilePath = path + "." + RandomString();
                    RPCHostDnDLog.WriteLogFile("Exception while deleteing rpctemp file - 1 [" + tmpFilePath + "] [" + e.ToString() + "]");
                }
            }

            // Read as 32-bit for OS type 5. The size is only added to the session total and is not
            // compared with the bytes received.
            byte[] totalFilesLen = new byte[8];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref totalFilesLen, 8);
            long fileSize = 0;
            if (RPC_FT_V_OSTYPE == 5)
            {
                fileSize = BitConverter.ToInt32(totalFilesLen, 0);
            }
            else
            {
                fileSize = BitConverter.ToInt64(totalFilesLen, 0);
            }

            // lmdFile stays null when the resolved path was not part of the drop list.
            string lmdFile = string.Empty;
            V2HFileLMDArray.TryGetValue(path, out lmdFile);

            int bytesReceived = 0;
            bool bufferContentIsNull = false;
            if (!File.Exists(tmpFilePath))
            {
                using (FileStream fsTemp = File.Create(tmpFilePath))
                {
                    RPCHostDnDLog.WriteLogFile("empty file created for path: " + path);
                }
            }
            TotalSizeForthisSession += fileSize;
            // The temp file is opened for appending and stays open until an end value or an
            // exception.
            FileStream fs = new FileStream(tmpFilePath, FileMode.Append, FileAccess.Write);
            try
            {
                while (1 == 1)
                {
                    byte[] codeOrLen = new byte[4];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref codeOrLen, 4);
                    // Each chunk starts with its raw length, and a value below 1 ends the file: 0
                    // and -1 finish normally, while -5 discards the temp file further down.
                    bytesReceived = BitConverter.ToInt32(codeOrLen, 0);
                    if (bytesReceived < 1) //-1 denotes the EOF //0 denotes EOF
                    {
                        RPCHostDnDLog.WriteLogFile("Initial length: " + bytesReceived);
                        break;
                    }

                    byte[] len = new byte[4];
                    CommonClasses.SocketCommunication.GetInstance.Receive(ref len, 4);
                    int fileLength = BitConverter.ToInt32(len, 0);
                    // The second field is the compressed length; a value below 1 means the chunk
                    // was sent raw, as SendChunkForProcessingWithoutCompression does.
                    bufferContentIsNull = fileLength < 1;
                    // connType 2 or 4 uses the plain layout written by SendChunkForProcessing.
                    // Other types read a further 4-byte length and decrypt before inflating.
                    if (App.connType == 2 || App.connType == 4)
                    {
                        if (!bufferContentIsNull)
                        {
                            byte[] compressedContents = new byte[fileLength];
                            CommonClasses.SocketCommunication.GetInstance.Receive(ref compressedContents, fileLength);
                            byte[] uncompressedContents = compressTool.uncompressData(compressedContents);
                            if (uncompressedContents.Length != 0)
                            {
                                // Write errors set the partial-failure flag but the loop goes on.
                                // The chunk has already been consumed, so continuing keeps the
                                // following fields aligned.
                                try
                                {
                                    fs.Write(uncompressedContents, 0, uncompressedContents.Length);
                                }
                                catch (Exception e)
                                {
                                    App.V2HPartialTransferFailure = true;
                                    RPCHostDnDLog.WriteLogFile("Couldnot write the file at " + path + ".rpctemp\n e: " + e.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            // A raw chunk is as long as the first field, so that many bytes are
                            // read and written unchanged.
                            byte[] compressedContents = new byte[bytesReceived];
                            try
                            {
                                CommonClasses.SocketCommunication.GetInstance.Receive(ref compressedContents, bytesReceived);
                                fs.Write(compressedContents, 0, compressedContents.Length);
                            }
                            catch (Exception e)
                            {
                                RPCHostDnDLog.WriteLogFile("Exception in DeCompress true case [ " + e.ToString() + "]");
                                RPCHostDnDLog.WriteLogFile("Couldnot write the file at " + path + ".rpctemp\n e: " + e.Message.ToString());
                                App.V2HPartialTransferFailure = true;
                            }
                        }
                    }
                    else
                    {
                        // On this branch every chunk carries a third 4-byte length, the size of
                        // the encrypted payload that follows.
                        byte[] WithOrwithoutcompression = new byte[4];
                        CommonClasses.SocketCommunication.GetInstance.Receive(ref WithOrwithoutcompression, 4);
                        int len2 = BitConverter.ToInt32(WithOrwithoutcompression, 0);
                        if (!bufferContentIsNull)
                        {
                            byte[] encryptedContents = new byte[len2];
                            CommonClasses.SocketCommunication.GetInstance.Receive(ref encryptedContents, len2);
                            byte[] decryptedContents = encryptTool.DecryptData(encryptedContents);
                            byte[] uncompressedContents = compressTool.uncompressData(decryptedContents);
                            if (uncompressedContents.Length != 0)
                            {
                                try
                                {
                                    fs.Write(uncompressedContents, 0, uncompressedContents.Length);
                                }
                                catch (Exception e)
                                {
                                    App.V2HPartialTransferFailure = true;
                                    RPCHostDnDLog.WriteLogFile("Couldnot write the file at " + path + ".rpctemp\n e: " + e.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            // Raw chunks here are decrypted but not inflated.
                            byte[] encryptedContents = new byte[len2];
                            CommonClasses.SocketCommunication.GetInstance.Receive(ref encryptedContents, len2);
                            byte[] decryptedContents = encryptTool.DecryptData(encryptedContents);
                            try
                            {
                                fs.Write(decryptedContents, 0, decryptedContents.Length);
                            }
                            catch (Exception e)
                            {
                                App.V2HPartialTransferFailure = true;
                                RPCHostDnDLog.WriteLogFile("Couldnot write the file at " + path + ".rpctemp\n e: " + e.Message.ToString());
                            }
                        }
                    }
                    RPCHostDnDLog.WriteLogFile("Total BackupSet Size [" + TotalBackupSetSize + "]");
                    // Progress advances by the raw chunk length.
                    UpdateProgress(path, bytesReceived, TotalBackupSetSize, stopwatch.Elapsed);
                }
            }
            catch (Exception e)
            {
                // Any exception closes the temp file and is rethrown to the receive loop, leaving
                // the partial temp file on disk.
                fs.Flush(true);
                fs.Close();
                fs = null;
                RPCHostDnDLog.WriteLogFile("Exception in Restoreitem [" + path + "][ " + e.Message.ToString() + "]");
                throw e;
            }
            // -5 means the transfer was abandoned; any other end value commits the temp file.
            if (bytesReceived != -5)
            {
                if (fs != null)
                {
                    fs.Flush(true);
                    fs.Close();
                    fs = null;
                }

                // An existing target has its attributes reset, is deleted and is replaced by the
                // temp file; Directory.Move also moves files. If that fails, the temp file is
                // moved beside it with an "RPC" prefix, so "D:\dst\a.txt" becomes
                // "D:\dst\RPCa.txt".
                if (File.Exists(path))
                {
                    try
                    {
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                        Directory.Move(tmpFilePath, path);
                    }
                    catch (Exception e)
                    {
                        RPCHostDnDLog.WriteLogFile("File deletion failed [" + path + "]" + e.ToString());
                        int PosOfLastSlash = path.LastIndexOf("\\");
                        string fileName = path.Substring(PosOfLastSlash + 1);
                        string LatestPath = path.Substring(0, PosOfLastSlash) + "\\RPC" + fileName;
                        RPCHostDnDLog.WriteLogFile("NewFilePath [" + LatestPath + "]");
                        Directory.Move(tmpFilePath, LatestPath);
                    }
                }
                else
                {
                    Directory.Move(tmpFilePath, path);
                }

                //Set Last Modified Date
                try
                {
                    // Parses the MM/dd/yyyy HH:mm:ss text by hand. Splitting on '/' gives month,
                    // day and "year time"; splitting that last part on whitespace gives year and
                    // time; the time splits on ':'. If that fails, Convert.ToDateTime with the
                    // current culture is tried, and a second failure is only logged.
                    try
                    {
                        string[] firstPart = lmdFile.Split('/');
                        string[] thrird = firstPart[2].Split(null);
                        string[] fourth = thrird[1].Split(':');
                        DateTime dt = new DateTime(Convert.ToInt32(thrird[0]), Convert.ToInt32(firstPart[0]), Convert.ToInt32(firstPart[1]), Convert.ToInt32(fourth[0]), Convert.ToInt32(fourth[1]), Convert.ToInt32(fourth[2]));
                        File.SetLastWriteTime(path, dt);
                        RPCHostDnDLog.WriteLogFile("Set LMD for File/Folder [ " + dt + "]");
                    }
                    catch (Exception)
                    {
                        File.SetLastWriteTime(path, Convert.ToDateTime(lmdFile));
                    }
                }
                catch (Exception) { RPCHostDnDLog.WriteLogFile("Couldnot Set LMD for " + path); }
            }
            else
            {
                // The abandoned temp file is closed and deleted. The session total, which already
                // includes this file's announced size, is still written to the ini.
                fs.Close();
                try
                {
                    if (File.Exists(tmpFilePath))
                    {
                        File.SetAttributes(tmpFilePath, FileAttributes.Normal);
                        File.Delete(tmpFilePath);
                    }
                }
                catch (Exception e)
                {
                    RPCHostDnDLog.WriteLogFile("Exception in deleteing temp_file at " + path + ".rpctemp: " + e.ToString());
                }
                UpdateFTSizeInIni();
            }
            // The resume entry is blanked and then removed, closing the record made before the
            // transfer.
            pIni.Write(App.username + App.hostdesc, "", "ResumePath");
            pIni.DeleteKey(App.username + App.hostdesc, "ResumePath");
            RPCHostDnDLog.WriteLogFile("Restored item");
        }
        #endregion
        /// <summary>
        /// This function updates the UI progress based on the size received till the restoration transfer.
        /// </summary>
        /// <param name="path">The path under transfer.</param>
        /// <param name="currentSize">The file size.</param>
        /// <param name="originalSize">Total file size to be transfered at FT level.</param>
        /// <param name="time">The restoration time elapsed in datetime format</param>
        /// <param name="bProgressbar">True while receiving files, false while sending files.</param>
        public void UpdateProgress(string path, long currentSize, long originalSize, TimeSpan time, bool bProgressbar = true)
        {
            // An empty path only shows the central status element. Otherwise the size is added to
            // the cumulative total and the percentage is computed with integer division: 25,600 of
            // 102,400 gives 25.
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    string fileName = string.Empty;
                    // Nothing here resets this value, so progress accumulates across every file of
                    // the process and is measured against TotalBackupSetSize.
                    CurrentBackedUpSize += currentSize;
                    App.CurrentPath = path.ToString();
                    RPCHostDnDLog.WriteLogFile("path" + path + "CurrentBackedUpSize - [" + CurrentBackedUpSize + "] Total Backupset Size - [" + originalSize + "]");
                    string DisplayString1 = string.Empty;
                    string DisplayString2 = string.Empty;
                    long rateInT = 0;
                    rateInT = (CurrentBackedUpSize * 100) / originalSize;
                    RPCHostDnDLog.WriteLogFile("rate  - [" + rateInT + "]");

                    // Sums the TimeSpan components into whole elapsed seconds, which stay zero
                    // during the first second.
                    long tottime = time.Seconds + (60 * time.Minutes) + (3600 * time.Hours) + (3600 * 24 * time.Days);

                    // Three cases. Still in progress after at least a second shows "N%" with the
                    // file name. The first second shows the percentage, or "..." when already
                    // done. Otherwise the transfer has reached its total and a 100% text with
                    // size, path and remaining time is built.
                    if (CurrentBackedUpSize < originalSize && tottime != 0)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                        {
                            CenterDropStatus.Visibility = System.Windows.Visibility.Collapsed;
                        }));

                        long velocity = CurrentBackedUpSize / tottime;
                        fileName = path.Substring(path.LastIndexOf('\\') + 1);
                        long rate = (CurrentBackedUpSize * 100) / originalSize;
                        string progressbar = ConvertSize(CurrentBackedUpSize, originalSize);
                        // The text is set only in drag-and-drop or copy-paste mode; in any other
                        // mode DisplayString1 stays empty and nothing is shown.
                        if (App.isDragAndDrop)
                        {
                            if (bProgressbar)
                            {
                                DisplayString1 = "Receiving Files" + " - " + rate + "%";
                            }
                            else
                            {
                                DisplayString1 = "Sending Files " + " - " + rate + "%";
                            }
                        }
                        if (App.bCopyPaste)
                        {
                            if (bProgressbar)
                            {
                                DisplayString1 = "Receiving Files" + " - " + rate + "%";
                            }
                            else
                            {
                                DisplayString1 = "Sending Files" + " - " + rate + "%";
                            }
                        }
                        DisplayString2 = @fileName;
                    }
                    #region Calculate File Restore rate
                    else if (tottime == 0)
                    {
                        if (App.isDragAndDrop)
                        {
                            try
                            {
                                if (CurrentBackedUpSize < originalSize)
                                {
                                    rateInT = (CurrentBackedUpSize * 100) / originalSize;
                                    if (rateInT < 100)
                                    {
                                        if (bProgressbar)
                                        {
                                            DisplayString1 = "Receiving Files" + " - " + rateInT + "%";

                                        }
                                        else
                                        {
                                            DisplayString1 = "Sending Files" + " - " + rateInT + "%";
                                        }
                                    }
                                }
                                else
                                {
                                    if (bProgressbar)
                                    {
                                        DisplayString1 = "Receiving Files" + "...";
                                    }
                                    else
                                    {
                                        DisplayString1 = "Sending Files" + "...";
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                RPCHostDnDLog.WriteLogFile("Exception @ calculating rate [" + exp.ToString() + "]");
                            }
                        }
                        else if (App.bCopyPaste)
                        {
                            try
                            {
                                if (CurrentBackedUpSize < originalSize)
                                {
                                    rateInT = (CurrentBackedUpSize * 100) / originalSize;
                                    if (rateInT < 100)
                                    {
                                        if (bProgressbar)
                                        { DisplayString1 = "Receiving Files" + " - " + rateInT + "%"; }
                                        else
                                        { DisplayString1 = "Sending Files" + " - " + rateInT + "%"; }
                                    }
                                }
                                else
                                {
                                    if (bProgressbar)
                                    {
                                        DisplayString1 = "Receiving Files" + "...";
                                    }
                                    else
                                    {
                                        DisplayString1 = "Sending Files" + "...";
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                RPCHostDnDLog.WriteLogFile("Exception @ calculating rate [" + exp.ToString() + "]");
                            }
                        }

                        DisplayString2 = path.Substring(path.LastIndexOf('\\') + 1);
                    }
                    #endregion Calculate File Restore rate
                    else
                    {
                        // Reached when the cumulative size has reached or passed the total and at
                        // least one second has passed.
                        string progressbar = ConvertSize(TotalBackupSetSize, originalSize);
                        if (App.isDragAndDrop)
                        {
                            // timeRemaining is fixed at 1, so the text always reads "1 Seconds".
                            long timeRemaining = 1;
                            if (timeRemaining > 0)
                            {
                                rateInT = 100;
                                string timeRemainingString = ConvertTime(timeRemaining);
                                string CurrentlyOrIntially = ConvertSize(originalSize, originalSize);
                                string strPath = string.Empty;
                                // Paths over 50 characters are cut to their first 49 plus "...".
                                if (path.Length > 50)
                                {
                                    strPath = path.Substring(0, 49) + "...";
                                }
                                else
                                {
                                    strPath = path;
                                }
                                if (bProgressbar)
                                {
                                    DisplayString1 = "Receiving Files" + " - " + rateInT + "%" + "     Size:" + progressbar + Environment.NewLine + " File path: " + strPath + Environment.NewLine + "Time remaining: " + timeRemainingString;
                                }
                                else
                                {
                                    DisplayString1 = "Sending Files" + " - " + rateInT + "%" + "     Size:" + progressbar + Environment.NewLine + " File path: " + strPath + Environment.NewLine + "Time remaining: " + timeRemainingString;
                                }
                            }
                            else
                            {
                                if (bProgressbar)
                                {
                                    DisplayString1 = "Receiving Files" + "...";
                                }
                                else
                                {
                                    DisplayString1 = "Sending Files" + "...";
                                }
                            }
                            DisplayString2 = fileName;
                            RPCHostDnDLog.WriteLogFile("Drag and Drop Transfer Finished");
                        }
                        else if (App.bCopyPaste)
                        {
                            long timeRemaining = 1;
                            if (timeRemaining > 0)
                            {
                                string strPath = string.Empty;
                                if (path.Length > 50)
                                {
                                    strPath = path.Substring(0, 49) + "...";
                                }
                                else
                                {
                                    strPath = path;
                                }
                                rateInT = 100;
                                string timeRemainingString = ConvertTime(timeRemaining);
                                string CurrentlyOrIntially = ConvertSize(originalSize, originalSize);
                                if (bProgressbar)
                                {
                                    DisplayString1 = "Receiving Files" + " - " + rateInT + "%" + "     Size:" + progressbar + Environment.NewLine + " File path: " + strPath + Environment.NewLine + "Time remaining: " + timeRemainingString;
                                }
                                else
                                {
                                    DisplayString1 = "Sending Files" + " - " + rateInT + "%" + "     Size:" + progressbar + Environment.NewLine + " File path: " + strPath + Environment.NewLine + "Time remaining: " + timeRemainingString;
                                }
                            }
                            DisplayString2 = fileName;
                        }
                    }
                    try
                    {
                        // Controls are updated through the Dispatcher because this method runs on
                        // the receive thread.
                        if (!string.IsNullOrEmpty(DisplayString1))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                            {
                                DnDProgress.Text = DisplayString1;

                                DnDProgress.ToolTip = DisplayString1;
                                // The file label shows at most 50 characters plus "..." and keeps
                                // the full name in its tooltip.
                                if (DisplayString2.Length > 50)
                                {
                                    string replacedpath = DisplayString2.Substring(0, 50) + "...";
                                    DnDFile.Text = replacedpath;
                                    DnDFile.ToolTip = DisplayString2;
                                }
                                else
                                {
                                    DnDFile.Text = DisplayString2;
                                    DnDFile.ToolTip = DisplayString2;
                                }
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        RPCHostDnDLog.WriteLogFile("Exception updating comments: error " + e.ToString());
                    }
                    // When receiving, the percentage and path are written to the ini under keys
                    // suffixed with multipleCount, which ShowFileCopyRate polls. The first such
                    // update in drag-and-drop or copy-paste mode starts that dialog thread.
                    if (bProgressbar)
                    {
                        IniFile pIni = new IniFile("RPCSettings.ini");
                        pIni.Write("DroppedFileTransferRate" + App.multipleCount, rateInT.ToString(), "General Settings");
                        pIni.Write("DroppedFilePath" + App.multipleCount, path.ToString(), "General Settings");
                        if (!bProgressDailog)
                        {
                            if (App.isDragAndDrop || App.bCopyPaste)
                            {
                                Thread copyRate = new Thread(() => ShowFileCopyRate(path.ToString()));
                                copyRate.Start();
                                bProgressDailog = true;
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    RPCHostDnDLog.WriteLogFile("Exception updating comments: error " + e2.ToString());
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
                {
                    CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
                }));
            }
        }
        /// <summary>
        /// This function will convert the seconds unit to (Seconds, Minutes, Hours) unit based on the seconds count.
        /// </summary>
        /// <param name="timeValue">Time in seconds.</param>
        /// <returns>Time in the required format.</returns>
        public string ConvertTime(long timeValue)
        {
            // Examples: 45 gives "45 Seconds", 125 gives "2 Minute(s) 5 Seconds", and 3725 gives
            // "1 Hour(s) 2 Minute(s)", since the seconds are dropped once hours appear.
            string updatedtime = string.Empty;
            if (timeValue < 60)
                updatedtime = timeValue.ToString() + " Seconds";
            else
            {
                long secondsLeft = timeValue % 60;
                timeValue = timeValue / 60;

                if (timeValue < 60)
                    updatedtime = timeValue.ToString() + " Minute(s) " + secondsLeft.ToString() + " Seconds";
                else
                {
                    long _minuteLeft = timeValue % 60;
                    timeValue = timeValue / 60;
                    updatedtime = timeValue.ToString() + " Hour(s) " + _minuteLeft.ToString() + " Minute(s)";
                }
            }
            return updatedtime;
        }
        /// <summary>
        /// This function converts the size into more appropriate unit(Byte, KB, Mb, Gb)
        /// </summary>
        /// <param name="currentSize">The Live size</param>
        /// <param name="originalSize">The full size</param>
        /// <returns>The string containing the required size unit.</returns>
        private string ConvertSize(long currentSize, long originalSize)
        {
            string FinalString = string.Empty;

            StringBuilder builder = new StringBuilder();
            // Produces text only when both sizes are non-zero and the current one does not exceed
            // the total; otherwise it returns "unable to calculate.".
            if (currentSize != 0 && originalSize != 0 && currentSize <= originalSize)
            {
                long downloaded = currentSize;
                if (downloaded < 1024)
                {
                    builder.Append(downloaded.ToString() + " B out of ");
                }
                else
                {
                    // Each step divides by 1024 and rounds to two decimals. 1,572,864 becomes 1536
                    // KB, which is not below 1024, so it becomes 1.5 MB; with a total of
                    // 10,485,760 the result is "1.5 MB out of 10 MB.".
                    decimal d_down = Convert.ToDecimal(downloaded);
                    d_down = Math.Round(d_down / 1024, 2);
                    if (d_down < 1024)
                    {
                        builder.Append(d_down.ToString() + " KB out of ");
                    }
                    else
                    {
                        d_down = Math.Round(d_down / 1024, 2);
                        if (d_down < 1024)
                        {
                            builder.Append(d_down.ToString() + " MB out of ");
                        }
                        else
                        {
                            d_down = Math.Round(d_down / 1024, 2);
                            builder.Append(d_down.ToString() + " GB out of ");
                        }
                    }
                }

                long FTFileSize_bytes = originalSize;

                if (FTFileSize_bytes < 1024)
                {
                    builder.Append(FTFileSize_bytes.ToString() + " B.");
                }
                else
                {
                    decimal ft_kb = Convert.ToDecimal(FTFileSize_bytes);
                    ft_kb = Math.Round(ft_kb / 1024, 2);
                    if (ft_kb < 1024)
                    {
                        builder.Append(ft_kb.ToString() + " KB.");
                    }
                    else
                    {
                        ft_kb = Math.Round(ft_kb / 1024, 2);
                        if (ft_kb < 1024)
                        {
                            builder.Append(ft_kb.ToString() + " MB.");
                        }
                        else
                        {
                            ft_kb = Math.Round(ft_kb / 1024, 2);
                            builder.Append(ft_kb.ToString() + " GB.");
                        }
                    }
                }
            }

            FinalString = builder.ToString();
            if (FinalString == string.Empty)
            {
                FinalString = "unable to calculate.";
            }
            return FinalString;
        }
        /// <summary>
        /// This function triggers the popup for drag and drop transfer progress
        /// </summary>
        private void ShowFileCopyRate(string path)
        {
            // Runs on its own thread. The dialog is modal with time estimates turned off. Each
            // second it rereads the rate and path that UpdateProgress writes to the ini, updates
            // both text lines and the bar, and ends the whole process through OnClose if the user
            // cancels.
            try
            {
                IniFile pIni = new IniFile("RPCSettings.ini");
                path = pIni.Read("DroppedFilePath" + App.multipleCount, "General Settings");
                pd = new NativeProgressDialog();
                pd.Title = "Copying...";
                pd.CancelMessage = "Please wait while the operation is cancelled";
                pd.Maximum = 100;

                string strOriPath = path.ToString().TrimEnd('\\');
                int indexOfSlash = strOriPath.LastIndexOf('\\');
                string strFileName = strOriPath.Substring(indexOfSlash + 1);
                pd.Line1 = "Copying  " + strFileName;

                string trimDestPath = string.Empty;
                string strDestTopPath = pIni.Read(App.username + App.hostdesc, "ResumePath");
                // Destination text is cut at 95 characters here, and at 90 plus "..." inside the
                // loop.
                if (strDestTopPath.ToString().Length > 100)
                {
                    trimDestPath = strDestTopPath.Substring(0, 95);
                }
                else
                {
                    trimDestPath = strDestTopPath;
                }
                pd.Line2 = "To  " + trimDestPath;
                int sliderValue = 0;
                pd.ShowDialog(
                        NativeProgressDialog.PROGDLG.Modal,
                        NativeProgressDialog.PROGDLG.NoTime,
                        NativeProgressDialog.PROGDLG.Normal);
                while (sliderValue <= 100)
                {
                    Thread.Sleep(1000);
                    string pPath = pIni.Read("DroppedFileTransferRate" + App.multipleCount, "General Settings");
                    path = pIni.Read("DroppedFilePath" + App.multipleCount, "General Settings");

                    string strOriPath1 = path.ToString().TrimEnd('\\');
                    int indexOfSlash1 = strOriPath1.LastIndexOf('\\');
                    string strFileName1 = strOriPath1.Substring(indexOfSlash1 + 1);
                    pd.Line1 = "Copying  " + strFileName1;

                    string currentDestPath = string.Empty;
                    if (App.CurrentPath.ToString().Length > 100)
                    {
                        currentDestPath = App.CurrentPath.Substring(0, 90) + "...";
                    }
                    else
                    {
                        currentDestPath = App.CurrentPath;
                    }
                    pd.Line2 = "To  " + currentDestPath;

                    if (!string.IsNullOrEmpty(pPath))
                    {
                        // Convert.ToInt32 throws on non-numeric ini text, which leaves the loop
                        // through the catch below.
                        sliderValue = Convert.ToInt32(pPath);
                    }
                    pd.Value = Convert.ToUInt32(sliderValue);
                    if (pd.HasUserCancelled)
                    {
                        RPCHostDnDLog.WriteLogFile("User cancelled Operation @ ShowFileCopyRate");
                        pd.CloseDialog();
                        OnClose();
                    }
                }
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ ShowFileCopyRate" + exp.ToString());
            }
        }

        /// <summary>
        /// Closes the websocket and aborts the receive thread, then ends the process. Each step has
        /// a fallback that marshals Shutdown and Kill to the UI thread, so the process ends even
        /// when a step throws.
        /// </summary>
        private void OnClose()
        {
            try
            {
                if (webSockClient != null)
                {
                    webSockClient.CloseConnection();
                }

                if ((ReceiveThread != null) && ReceiveThread.IsAlive)
                {
                    ReceiveThread.Abort();
                }
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }

            try
            {
                Process.GetCurrentProcess().Kill();
                Application.Current.Shutdown();
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ OnClose [ " + exp.ToString() + "]");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    RPCHostDnDLog.WriteLogFile("User cancelled Operation - Closing progress bar window");
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
            {
                RPCHostDnDLog.WriteLogFile("User cancelled Operation - Closing progress bar window");
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }));
        }

        /// <summary>
        /// The second if/else runs after the first and decides the final text: drag-and-drop mode
        /// shows the drag-and-drop message and every other mode the copy-and-paste one. Ten seconds
        /// later timer_Tick ends the process.
        /// </summary>
        private void H2VDragDropClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RPCHostDnDLog.WriteLogFile("Operation aborted");
                CenterDropStatus.Visibility = Visibility.Visible;
                if (App.bCopyPaste)
                {
                    DnDCenterProgress.Text = "Copy and paste transfer aborted";
                    DnDProgress.Text = "Copy and paste transfer aborted";
                }
                else
                {
                    DnDCenterProgress.Text = "Drag and drop transfer aborted";
                    DnDProgress.Text = "Drag and drop transfer aborted";
                }
                if (App.isDragAndDrop)
                {
                    DnDCenterProgress.Text = "Drag and drop transfer aborted";
                    DnDProgress.Text = "Drag and drop transfer aborted";
                }
                else
                {
                    DnDCenterProgress.Text = "Copy and paste transfer aborted";
                    DnDProgress.Text = "Copy and paste transfer aborted";
                }

            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ H2VDragDropClose_MouseDown [" + exp.ToString() + "]");
            }
            System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

            dispatcherTimer.Interval = TimeSpan.FromSeconds(10);
            dispatcherTimer.Tick += timer_Tick;
            dispatcherTimer.Start();
        }
        /// <summary>
        /// Runs on the UI thread as a DispatcherTimer tick; Shutdown and Kill end the process at
        /// the first tick, so the timer does not fire twice.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
            {
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }));
        }

        private void H2VDragDropClose_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        private void H2VDragDropClose_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// This function sets the window size and places it at the bottom right of the work area.
        /// </summary>        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fixed 300 by 70 window placed at the bottom-right of the work area: with a work-area
            // right edge of 1920, Left becomes 1620.
            Title = "CalvaBex";
            MinHeight = 70;
            Height = 70;
            Width = 300;
            MinWidth = 300;
            Rect workArea = System.Windows.SystemParameters.WorkArea;
            Left = workArea.Right - Width;
            Top = workArea.Bottom - Height;
        }

        /// <summary>
        /// Reads a 4-byte length and that many UTF-8 bytes of a folder name relative to the
        /// destination, joins and normalizes it, and replies with a 4-byte success or failure code.
        /// A path outside the destination is refused without creating anything, and an existing
        /// folder counts as success.
        /// </summary>
        private void CreateNewRemoteFolderForDragAndDrop()
        {
            RPCHostDnDLog.WriteLogFile("Creating New Folder for drag drop");
            int iLen = 0;
            // Receive takes this 1024-byte buffer by ref.
            byte[] _fileData = new byte[1024];
            byte[] oLenFileToReceive = new byte[4];
            CommonClasses.SocketCommunication.GetInstance.Receive(ref oLenFileToReceive, 4);
            iLen = BitConverter.ToInt32(oLenFileToReceive, 0);
            RPCHostDnDLog.WriteLogFile("len received: " + iLen);
            CommonClasses.SocketCommunication.GetInstance.Receive(ref _fileData, iLen);

            string sPath = System.Text.Encoding.UTF8.GetString(_fileData, 0, iLen);            
            if (HostDestination.EndsWith("\\"))
            {
                sPath = HostDestination + sPath;
            }
            else
            {
                sPath = HostDestination + "\\" + sPath;
            }
            // WindowsPath runs after the join, so a name containing forward slashes has
            // backslashes and colons removed from the whole path, destination included.
            sPath = WindowsPath(sPath);
            RPCHostDnDLog.WriteLogFile("new folder name received: " + sPath);
            bool createFailed = false;
            try
            {
                if (!IsUnderHostDestination(sPath))
                {
                    createFailed = true;
                }
                else if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
            }
            catch (Exception)
            {
                createFailed = true;
            }

            byte[] signal;
            if (createFailed)
            {
                signal = BitConverter.GetBytes(RPCConstants.RPC_FT_CMD_CREATE_NEW_FOLDER_FAILED);
                SocketCommunication.GetInstance.Send(signal, 4);
            }
            else
            {
                byte[] successSignal = BitConverter.GetBytes(RPCConstants.RPC_FT_CMD_CREATE_NEW_FOLDER_SUCCESS);
                SocketCommunication.GetInstance.Send(successSignal, 4);
            }
        }

        /// <summary>
        /// DragMove lets the window be moved by a left-button press on it; exceptions it throws are
        /// only logged.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception exp)
            {
                RPCHostDnDLog.WriteLogFile("Exception @ Window_MouseLeftButtonDown [" + exp.ToString() + "]");
            }
        }
    }
}
