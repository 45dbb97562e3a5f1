/*
 * Runs a small progress window that moves files between this viewer machine and a remote host over
 * a websocket. It can send dropped or pasted items to the host, or pull copied host items down to
 * a local folder. The constructor calls StartConnection, which opens the websocket, runs the
 * protocol and OS-type handshake, and starts a worker thread for the direction chosen by the App
 * mode flags. For host-to-viewer runs the worker sends the chosen host paths and reads back an
 * enumerated listing. It skips files already present locally with equal size and modification
 * time, then requests each remaining file and streams its chunks into a temporary file that is
 * renamed when complete. Progress is shown in the window and written to RPCSettings.ini, which a
 * separate native-dialog thread polls, and a listener thread closes the application when the host
 * sends code 44.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using RPCViewerDnDUtility.CommonClasses;
using System.Diagnostics;
using System.Text;
using RPCViewerDnDUtility;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace RPCViewerDnDUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region "  Variables  "
        /// <summary>
        /// Set from the single byte the host sends back in SendAndReceiveOSType.
        /// </summary>
        public int RPC_FT_H_OSTYPE = 0;
        /// <summary>
        /// StartConnection aborts this thread if it is still alive before it opens a new
        /// connection.
        /// </summary>
        public System.Threading.Thread SuiteReconnectionThread;
        /// <summary>
        /// Raw socket that StartConnection shuts down and closes before reconnecting and that the
        /// close paths close; it is handed to FileTransferEngine together with webSock for uploads.
        /// </summary>
        private Socket handler;
        /// <summary>
        /// Websocket client that InitializeClientSocketForWebSocket builds or reuses; once
        /// connected it is registered with SocketCommunication, whose singleton carries the command
        /// traffic in the methods below.
        /// </summary>
        private RPCWebSocketClient webSock;
        public bool IsLanConnSuccess = false;
        /// <summary>
        /// Set true only after the websocket reports connected; TimeOutForWS checks it to decide
        /// whether the 30-second timeout counts as a failure.
        /// </summary>
        public bool IsWSConnSuccess = false;
        public bool LANFailed = false;
        /// <summary>
        /// Raised when no proxy address is configured or when the connection timeout fires; the
        /// connect polling loop breaks on it and StartConnection then takes its failure branch.
        /// </summary>
        public bool WSFailed = false;
        /// <summary>
        /// Thread running ReceiveForSecondConn; it is aborted and replaced after each successful
        /// websocket connection.
        /// </summary>
        private Thread SecondConnForLan;
        /// <summary>
        /// Socket read by the LAN branch of ReceiveForSecondConn, one byte at a time.
        /// </summary>
        private Socket LANSecondSocket;
        /// <summary>
        /// True after a successful websocket setup and false after a failed one.
        /// </summary>
        public bool Connectionestablished = false;
        /// <summary>
        /// Read from RPCSettings.ini in StartConnection; it decides which of the three websocket
        /// URL forms is built, and when it is set and differs from App.proxyTopic it is sent as the
        /// token_owner parameter.
        /// </summary>
        private string OwnerTopicID = string.Empty;
        /// <summary>
        /// Holds the worker for whichever direction is running, the upload thread from StartV2HDrop
        /// or the STA download thread from StartH2VDrop, so every close path can abort it through
        /// this one field.
        /// </summary>
        private Thread ViewerTohostThread = null;
        /// <summary>
        /// Static flag raised by the close paths before the sockets are torn down.
        /// </summary>
        public static bool bCloseFT = false;
        /// <summary>
        /// Paths to transfer, built by StartV2HDrop or StartH2VDrop just before the worker thread
        /// starts and read by that thread.
        /// </summary>
        private CArchiveList m_InputList = null;
        public static bool HostToViewer = false;
        /// <summary>
        /// Byte count the host reports for the whole set, minus TotalSizeToSkipH2V; UpdateProgress
        /// divides by it, so it is the denominator for every file in the run, not for one file.
        /// </summary>
        public long TotalBackupSetSize = 0;
        public long TotalBackupFileCount = 0;
        /// <summary>
        /// Running sum of the chunk sizes passed to UpdateProgress; it accumulates across all files
        /// of a run rather than per file.
        /// </summary>
        public long CurrentBackedUpSize = 0;
        
        /// <summary>
        /// Host path of the file being resumed; StartFTH2V strips RightSourcePath from it to
        /// rebuild the local target path.
        /// </summary>
        public string strH2VResumeFilePath = string.Empty;
        /// <summary>
        /// Modification-time text of the file RestoreFromHost most recently started, copied from
        /// H2VFileLMDArray.
        /// </summary>
        public string m_strLMD = string.Empty;
        /// <summary>
        /// Host paths still to be downloaded, in the same normalised form used as keys in the
        /// dictionaries below; the enumeration adds each entry and removes those found identical
        /// locally.
        /// </summary>
        private List<string> H2VBackupList = new List<string>();
        private List<string> ExistingItemList = new List<string>();
        /// <summary>
        /// Distinct parent folders of the requested host items, each ending in a backslash; cutting
        /// the first one contained in a host path gives the relative path placed under
        /// LeftSourcePath.
        /// </summary>
        public List<string> RemoteItemsParentPathList = new List<string>();
        /// <summary>
        /// Host path to file size from the enumeration, used by the per-file free-space check when
        /// the whole set does not fit on the drive.
        /// </summary>
        private Dictionary<string, long> FileSizeArray = new Dictionary<string, long>();
        /// <summary>
        /// Host path to the trimmed modification-time text from the enumeration; it is applied to
        /// the downloaded file after StartRestoreEngine renames it into place.
        /// </summary>
        private Dictionary<string, string> H2VFileLMDArray = new Dictionary<string, string>();
        /// <summary>
        /// Host paths whose local file exists but differs in size or modification time; a true
        /// entry makes StartH2VBackup ask before the file is overwritten.
        /// </summary>
        private Dictionary<string, bool> ExistingItemDictionary = new Dictionary<string, bool>();
        public bool waitBeforeClose;
        /// <summary>
        /// Sum of the sizes of files skipped because the local copy matched; InitiateBackupFromHost
        /// subtracts it from the host-reported total.
        /// </summary>
        public long TotalSizeToSkipH2V = 0;
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        public CompressionHelper compressTool = new CompressionHelper();
        /// <summary>
        /// Length of the file most recently announced by the host in RestoreFromHost.
        /// </summary>
        public long m_Size = 0;
        /// <summary>
        /// Last path shown by UpdateProgress, trimmed.
        /// </summary>
        public string prevbackupPath = string.Empty;
        public static bool ViewerToHost = false;
        /// <summary>
        /// Upload engine created on the worker thread for each viewer-to-host run and given this
        /// window instance.
        /// </summary>
        private FileTransferEngine ft;
        /// <summary>
        /// Set once the native progress-dialog thread has started, so UpdateProgress starts it only
        /// once per window.
        /// </summary>
        public bool bProgressDailog = false;
        /// <summary>
        /// Replaced with a fresh dialog each time ShowFileCopyRate runs.
        /// </summary>
        NativeProgressDialog pd = new NativeProgressDialog();
        #endregion
        #region " Initialize MainWindow "
        /// <summary>
        /// Sizes the window as a short strip, docks it to the bottom-right of the work area and
        /// connects at once; StartConnection runs on the UI thread here, so the window processes no
        /// messages until the websocket connects or fails.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            this.Title = "CalvaBex";

            //set width and max width of the window
            this.MinHeight = 70;
            this.Height = 70;

            this.Width = 300;
            this.MinWidth = 300;

            //set default position to window
            System.Windows.Rect workingArea = SystemParameters.WorkArea;
            // The work area excludes the taskbar; with a right edge of 1920 and a bottom of 1040
            // the window lands at Left 1620, Top 970.
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            this.StartConnection();

        }
        #endregion

        #region "Window Loaded Event"
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region FT Helpers

        /// <summary>
        /// Initiate Connection
        /// </summary>
        /// <param name="isReconnection"></param>
        public void StartConnection(bool isReconnection = false)
        {
            // Any previous connection is torn down first: the reconnection thread is aborted, then
            // the raw socket is shut down in both directions and closed; a Shutdown failure on an
            // already-disconnected socket is ignored so that Close still runs.
            if (SuiteReconnectionThread != null)
            {
                if (SuiteReconnectionThread.IsAlive == true)
                    SuiteReconnectionThread.Abort();
            }

            if (handler != null)
            {
                try
                {
                    handler.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                handler.Close();
            }

            // The stored user name is used as the key for the second read, so OwnerTopicID depends
            // on both entries; it has to be set before InitializeClientSocketForWebSocket, which
            // compares it while building the URL.
            IniFile ini = new IniFile("RPCSettings.ini");
            string strUserName = ini.Read("Username", "DesktopIconClick");
            OwnerTopicID = ini.Read(strUserName, "AT");
            // Blocks, polling every 150 ms, until the websocket connects or the 30-second timer
            // raises WSFailed.
            InitializeClientSocketForWebSocket();
            if (!WSFailed)
            {
                // A reconnection skips the protocol and OS-type exchange, and the OS-type step
                // runs only after a protocol reply other than 0.
                if (!isReconnection)
                {
                    if (AuthenticationForViewerLaunch())
                    {
                        SendAndReceiveOSType();
                    }
                }

                // Mode flags are tested in this order and only the first true one starts a
                // transfer: both viewer-to-host modes start the upload, and both host-to-viewer
                // modes start the download.
                if (App.dragAndDrop)
                {
                    RPCViewerDnDLog.WriteLogFile("Drag and Drop 2");
                    StartV2HDrop();
                }
                else if(App.CopyAndPaste)
                {
                    RPCViewerDnDLog.WriteLogFile("Started StartCopyAndPaste ws");
                    StartV2HDrop();
                }
                else if (App.H2VCopyAndPaste)
                {
                    RPCViewerDnDLog.WriteLogFile("Start H2V Copy");
                   StartH2VDrop();
                }
                else if (App.H2VdragAndDrop)
                {
                    RPCViewerDnDLog.WriteLogFile("Start H2V DragNDrop");
                    StartH2VDrop();
                }
            }
            else
            {
                // Without a connection, a transfer mode shows the failure text for two seconds and
                // then ends the process; outside those modes only the cursor is reset.
                if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                    new MethodInvoker(delegate
                    {
                        DnDCenterProgress.Text = "Connection failed, try again";
                        DnDProgress.Text = "Connection failed, try again";
                        DnDFile.Text = "";
                    }));
                    Thread.Sleep(2000);
                    Environment.Exit(0);
                }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new MethodInvoker(delegate
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }));
            }

        }

        #region "DragNDrop Code"
        /// <summary>
        /// To start filetransfer viewertohost drag and drop
        /// </summary>
        private void StartV2HDrop()
        {
            // Items arrive as one '|'-separated string, so "C:\a.txt|C:\dir" gives two entries in
            // m_InputList.
            RPCViewerDnDLog.WriteLogFile("V2H DragNDrop list: " + App.dragDropPath);
            try
            {
                string[] szItems = App.dragDropPath.Split('|');
                if (szItems.Length > 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string item in szItems)
                    {
                        m_InputList.add(item);
                    }

                    // Any earlier worker is aborted first, because both directions share
                    // ViewerTohostThread and m_InputList has just been replaced.
                    if (ViewerTohostThread != null)
                    {
                        if (ViewerTohostThread.IsAlive == true)
                            ViewerTohostThread.Abort();
                    }

                    ViewerTohostThread = new Thread(new ThreadStart(StartViewerUtilityForV2HDragAndDrop));
                    ViewerTohostThread.Start();
                }
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ StartV2HDrop  [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Worker entry for uploads: the engine sends m_InputList over the existing connection
        /// objects, and if it throws in one of the listed modes the window closes through
        /// CloseAfterDragAndDrop.
        /// </summary>
        private void StartViewerUtilityForV2HDragAndDrop()
        {
            try
            {
                ft = new FileTransferEngine(this);
                ft.DoUploadForDragAndDrop(m_InputList, handler, webSock, true);
            }
            catch (Exception)
            {
                if (App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                {
                    CloseAfterDragAndDrop();
                }
            }
        }

        #region "Close After DragAndDrop"
        /// <summary>
        /// Callback of the five-second timer in EndOfDragAndDrop; it runs on a thread-pool thread.
        /// </summary>
        private void TimerCloseAfterDragAndDrop(object state)
        {
            CloseAfterDragAndDrop();
        }

        /// <summary>
        /// Shows the completion message for an upload run and then ends the process; the one-shot
        /// timer calls CloseAfterDragAndDrop after five seconds if the process is still alive.
        /// </summary>
        public void EndOfDragAndDrop()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
            new MethodInvoker(delegate
            {
                CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
            }));

            #region "File transfer completed status update code"
            ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
                    string DisplayString1 = string.Empty;
                    DisplayString1 = "File transfer successfully completed.";
                    string DisplayString2 = "";

                        RPCViewerDnDLog.WriteLogFile("Drag N Drop File(s) Transferred");

            try
            {
                if (!string.IsNullOrEmpty(DisplayString1))
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                    new MethodInvoker(delegate
                    {
                        DnDCenterProgress.Text = DisplayString1;

                        DnDProgress.Text = DisplayString1;
                        if (DisplayString2.Length > 50)
                        {
                            string szDisplayString = DisplayString2.Substring(0, 49) + "...";
                            DnDFile.Text = szDisplayString;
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
            catch (Exception)
            { }
            #endregion

            // A period of -1 makes the timer fire only once, 5000 ms after it is created.
            Timer timer = new Timer(TimerCloseAfterDragAndDrop, null, 5000, -1);
            try
            {
                Environment.Exit(1);
                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Format Size
        /// </summary>
        private string ConvertSize(long currentSize, long originalSize)
        {
            string szProgressSize = string.Empty;

            string szStatus = string.Empty;
            // Both sizes have to be non-zero and the current size must not exceed the original,
            // otherwise the fallback text is returned. Each size is divided by 1024 and rounded to
            // two places until it is below 1024 or reaches GB, so 1536 and 3145728 give "1.5 KB
            // out of 3 MB.".
            if ((currentSize != 0) && (originalSize != 0) && (currentSize <= originalSize))
            {
                {
                    StringBuilder progressDisplay = new StringBuilder();

                    long currSize = currentSize;
                    if (currSize < 1024)//size is less than KB
                    {
                        progressDisplay.Append(currSize.ToString() + " B out of ");
                    }
                    else
                    {
                        // Each further division works on the value already rounded for the
                        // previous unit.
                        decimal sz = Convert.ToDecimal(currSize);
                        sz = Math.Round(sz / 1024, 2);
                        if (sz < 1024)//size is less than MB
                        {
                            progressDisplay.Append(sz.ToString() + " KB out of ");
                        }
                        else
                        {
                            sz = Math.Round(sz / 1024, 2);
                            if (sz < 1024)//size is less than GB
                            {
                                progressDisplay.Append(sz.ToString() + " MB out of ");
                            }
                            else
                            {
                                // GB is the top unit, so a value stays in GB however large it is;
                                // 2 TB is shown as 2048 GB.
                                sz = Math.Round(sz / 1024, 2);
                                {
                                    progressDisplay.Append(sz.ToString() + " GB out of ");
                                }
                            }
                        }
                    }

                    long originalSz = originalSize;
                    if (originalSz < 1024)//size is less than KB
                    {
                        progressDisplay.Append(originalSz.ToString() + " B.");

                    }
                    else
                    {
                        decimal szO = Convert.ToDecimal(originalSz);
                        szO = Math.Round(szO / 1024, 2);
                        if (szO < 1024)//size is less than MB
                        {
                            progressDisplay.Append(szO.ToString() + " KB.");
                        }
                        else
                        {
                            szO = Math.Round(szO / 1024, 2);
                            if (szO < 1024)//size is less than GB
                            {
                                progressDisplay.Append(szO.ToString() + " MB.");

                            }
                            else
                            {
                                szO = Math.Round(szO / 1024, 2);
                                progressDisplay.Append(szO.ToString() + " GB.");

                            }
                        }
                    }

                    szStatus = progressDisplay.ToString();

                }
            }

            // Covers zero sizes and a current size above the original.
            if (szStatus == string.Empty)
                szStatus = "unable to calculate.";

            return szStatus;
        }

        /// <summary>
        /// If the orderly close throws, the process is still ended from the UI thread.
        /// </summary>
        private void CloseAfterDragAndDrop()
        {
            try
            {

                UserCloseForDragAndDrop();
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                    new MethodInvoker(delegate
                    {
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));              
            }
        }

        /// <summary>
        /// Tells the host the upload is complete, tears down the connections and the worker, then
        /// shuts the application down and kills the process; a failed send is ignored so the local
        /// shutdown still happens.
        /// </summary>
        public void UserCloseForDragAndDrop()
        {
            byte[] msg = new byte[1];
            msg[0] = RPCConstants.RPC_FT_CMD_FULL_BACKUP_COMPLETE;

            try
            {
                SocketCommunication.GetInstance.Send(msg, sizeof(Byte));
            }
            catch (Exception)
            {
            }
            try
            {
                // bCloseFT is raised before the sockets close.
                bCloseFT = true;
                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                if (ViewerTohostThread != null)
                {
                    if (ViewerTohostThread.IsAlive == true)
                        ViewerTohostThread.Abort();
                }
            }
            catch (Exception)
            {

            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            new MethodInvoker(delegate
            {

                // Kill follows Shutdown so the process ends even while foreground worker threads
                // are still running; Shutdown alone stops only the WPF application.
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }));
        }
        #endregion

        #endregion

        #region "CopyNPaste Code"

        /// <summary>
        /// Prepares a host-to-viewer download. Host paths come from the H2VDraggedFilepaths entry
        /// of RPCSettings.ini, RightSourcePath becomes the parent folder of the first one, and
        /// LeftSourcePath becomes the local drop folder with fallbacks; then the STA worker
        /// H2VRestoreThread is started.
        /// </summary>
        private void StartH2VDrop()
        {
            try
            {
                RPCViewerDnDLog.WriteLogFile("H2V Drag file list: " + App.CopiedItemsPath);
                IniFile ini = new IniFile("RPCSettings.ini");
                string tempPath = ini.Read("H2VDraggedFilepaths", "General Settings");
                string[] readPath = tempPath.Split('|');
                RPCViewerDnDLog.WriteLogFile("H2V Drop file list: " + readPath[0]);
                RPCViewerDnDLog.WriteLogFile("readPath count: " + readPath.Count());
                RPCViewerDnDLog.WriteLogFile("H2V Drag-1 file list: " + readPath[0]);
                string tempLeftPath = WindowsPath(readPath[0]);
                // Parent of the first path, keeping its trailing backslash: "D:\Share\Docs\" and
                // "D:\Share\report.txt" both give "D:\Share\"; the enumeration and RestoreFromHost
                // cut this prefix when no parent list applies.
                RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath = tempLeftPath.Substring(0, tempLeftPath.TrimEnd('\\').LastIndexOf("\\") + 1);
                Thread.Sleep(1000);
                // Destination fallbacks run in order: the dropped-path entry, then the
                // copied-destination entry, then the desktop directory, then the Desktop folder if
                // the value is still empty or holds the "<not a directory>" text.
                RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath = ini.Read("H2VDroppedFilePath", "General Settings");
                
                if (string.IsNullOrEmpty(RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath))
                {
                    RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath = ini.Read("H2VCopiedDestinationPath", "General Settings");
                }
                if (string.IsNullOrEmpty(RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath))
                {
                    RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                }
                if ((string.IsNullOrEmpty(RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath) || RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath  == "<not a directory>"))
                {
                    RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                RPCViewerDnDLog.WriteLogFile("RPCConstants.LeftSourcePath1: " + RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath);
                RPCViewerDnDLog.WriteLogFile("RPCConstants.dragDropPath: " + App.dragDropPath);
                RPCViewerDnDLog.WriteLogFile("RPCConstants.CopiedItemsPath: " + App.CopiedItemsPath);
                RPCViewerDnDLog.WriteLogFile("RPCConstants.RightSourcePath: " + RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath);

                if (readPath.Length > 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string item in readPath)
                    {
                       
                        // Each path is normalised with WindowsPath so that it has the form the
                        // enumeration later produces for the same items.
                        m_InputList.add(WindowsPath(item));
                    }
                    if (ViewerTohostThread != null)
                    {
                        if (ViewerTohostThread.IsAlive == true)
                            ViewerTohostThread.Abort();
                    }

                    // The thread runs in a single-threaded apartment; StartH2VBackup shows message
                    // boxes from this thread directly rather than through the Dispatcher.
                    ViewerTohostThread = new Thread(new ParameterizedThreadStart(H2VRestoreThread));
                    ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                    ViewerTohostThread.Start();
                }
            }

            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Exception during drag drop: " + e.Message);
            }
        }
        #endregion

        #region "H2V FT Code

        /// <summary>
        /// Send Backup List
        /// </summary>
        private bool HostBackupList(CArchiveList list)
        {
            // Sends each requested host path as a 4-byte length followed by its UTF-8 bytes, then
            // a terminating length: 0 normally, or -5 when App.H2VStop is set, in which case false
            // is returned.
            RemoteItemsParentPathList.Clear();
            int len = 0;
            
            bool bDataReceived = true;
            int sendCount = 0;
            foreach (string item in list.m_strList)
            {
                    // Only the two host-to-viewer modes record parent folders; in other modes
                    // RemoteItemsParentPathList stays empty and the receivers fall back to
                    // RightSourcePath.
                    if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
                    {
                        //last \\ and strip
                        string remotePath = item.Substring(0, item.TrimEnd('\\').LastIndexOf("\\") + 1);
                        if (!RemoteItemsParentPathList.Contains(remotePath))
                        {
                            RemoteItemsParentPathList.Add(remotePath);
                        }
                    
                    }
                if (!App.H2VStop)
                {
                    // After every 100 items, connection types 2 and 4 pause 50 ms before the next
                    // send; the counter also advances for items not sent after a stop.
                    if (sendCount >= 100)
                    {
                        sendCount = 0;
                        if (App.connType == 2 || App.connType == 4)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    // The length is the UTF-8 byte count, not the character count, so "é" counts
                    // as 2 bytes and a path with non-ASCII characters announces more than its
                    // string length.
                    byte[] bytes = Encoding.UTF8.GetBytes(item);
                    len = bytes.Length;
                    // BitConverter writes the length in the machine's byte order, which is
                    // little-endian on common Windows hardware.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(len), sizeof(Int32));
                    SocketCommunication.GetInstance.Send(bytes, len);
                }
                sendCount++;
            }

            // The terminator tells the host whether the list is complete; -5 is also the value the
            // host uses to signal a stop in the listing and in the chunk stream.
            if (!App.H2VStop)
            {
                len = 0;
            }
            else
            {
                len = -5;
                bDataReceived = false;
            }

            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(len), sizeof(Int32));

            return bDataReceived;
        }

        /// <summary>
        /// Receive enumerated item list
        /// </summary>
        private bool ReceiveEnumeratedItemListFromHost()
        {
            int myLen = 0;
            string myPath = string.Empty;

            // Each record from the host is a 4-byte path length, the UTF-8 path, an 8-byte size, a
            // 4-byte length and the modification-time text. A length of 0 or less ends the list,
            // with -5 meaning the host stopped, which returns false. Per record the host path is
            // mapped to a local file; matching local files leave the download list and differing
            // ones are marked for an overwrite prompt.
            FileSizeArray.Clear();
            H2VFileLMDArray.Clear();

            bool bDataReceived = true;

            ExistingItemDictionary.Clear();

            // State from a previous run is cleared here; H2VBackupList is cleared by
            // H2VRestoreThread instead.
            TotalSizeToSkipH2V = 0;
            bool firstCheck = true;
            byte[] msgToRead = new byte[4];
            // The first read passes -1 as its last argument, later reads pass 0.
            SocketCommunication.GetInstance.Receive(ref msgToRead, sizeof(Int32), -1);

            //Get length of server response
            myLen = BitConverter.ToInt32(msgToRead, 0);
            // An empty listing, a first length of 0, returns true with nothing queued, so the
            // caller still goes on to read the total size.
            if (myLen <= 0)
            {
                if (myLen == -5)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped , recieved -5");
                    }
                    return false;
                }
                return true;
            }
            while (true)
            {
                // The first record's length was already read above, so only later iterations read
                // a new one.
                if (firstCheck == false)
                {
                    msgToRead = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref msgToRead, sizeof(Int32), 0);

                    //Get length of server response
                    myLen = BitConverter.ToInt32(msgToRead, 0);
                    if (myLen <= 0)
                    {
                        if (myLen == -5)
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped 1 , recieved -5");
                            }
                            bDataReceived = false;
                            break;
                        }
                        return true;
                    }
                }
                firstCheck = false;
                    // The buffer is sized from the received length, which is always positive here
                    // because lengths of 0 or less leave the loop.
                    byte[] buffer = new byte[myLen];
                    SocketCommunication.GetInstance.Receive(ref buffer, myLen, 0);

                    myPath = Encoding.UTF8.GetString(buffer, 0, myLen);
                    // Normalised before use as a key, so H2VBackupList, FileSizeArray,
                    // H2VFileLMDArray and ExistingItemDictionary all share one path form.
                    myPath = this.WindowsPath(myPath);
                    // Added before the local comparison; a matching local file removes it again
                    // below.
                    H2VBackupList.Add(myPath);

                    // The size arrives as a signed 8-byte value in machine byte order.
                    byte[] fileLenArr = new byte[8];
                    SocketCommunication.GetInstance.Receive(ref fileLenArr, sizeof(long), 0);
                    if (fileLenArr == null)
                    {
                        RPCViewerDnDLog.WriteLogFile("size of file is null");
                    }
                    //Get length of server response
                    long fileLen = BitConverter.ToInt64(fileLenArr, 0);

                    byte[] lmdFileArrLenArr = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lmdFileArrLenArr, sizeof(UInt32), 0);
                    if (lmdFileArrLenArr == null)
                    {
                        RPCViewerDnDLog.WriteLogFile("lmdFileArrLenArr is null");
                    }

                    int lmdFileArrLen = BitConverter.ToInt32(lmdFileArrLenArr, 0);

                    byte[] receivedLmdFileArr = new byte[lmdFileArrLen];
                    SocketCommunication.GetInstance.Receive(ref receivedLmdFileArr, lmdFileArrLen, 0);
                    if (receivedLmdFileArr == null)
                    {
                        RPCViewerDnDLog.WriteLogFile("lmdFileArr is null");
                    }

                    string receivedLmdFile = Encoding.UTF8.GetString(receivedLmdFileArr, 0, lmdFileArrLen);

                    string myPath1 = string.Empty;
                    if (App.H2VdragAndDrop||App.H2VCopyAndPaste)
                    {
                        string remoteItemParentPath = string.Empty;
                        if (RemoteItemsParentPathList.Count > 0)
                        {
                            // The first recorded parent contained anywhere in the host path is
                            // used; for "D:\Share\Docs\report.txt" with parent "D:\Share\" the
                            // relative part is "Docs\report.txt".
                            foreach (string remoteItem in RemoteItemsParentPathList)
                            {
                                //check for remoteitempath in item path 
                                if (myPath.Contains(remoteItem))
                                {
                                    remoteItemParentPath = remoteItem;
                                    myPath1 = myPath.Substring(remoteItemParentPath.Length);
                                    RPCViewerDnDLog.WriteLogFile("H2V: Enumerated List RestoreFromHost : Item Parent Path  " + remoteItemParentPath.ToString());
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no parents recorded, RightSourcePath, the parent of the first
                            // dragged path, is cut off instead.
                            myPath1 = myPath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
                        }
                    }
                    else
                    {
                        myPath1 = myPath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
                    }
                    if (myPath1.StartsWith("\\"))
                    {
                        myPath1 = myPath1.TrimStart('\\');
                    }
                    
                    string Filepath = string.Empty;
                    // Joins with exactly one backslash: a LeftSourcePath of "E:\Drop" or
                    // "E:\Drop\" both give "E:\Drop\Docs\report.txt".
                    if (RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
                    {
                        Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + myPath1;
                    }
                    else
                    {
                        Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + "\\" + myPath1;
                    }

                    RPCViewerDnDLog.WriteLogFile("Checking File " + Filepath);
                    // A trailing backslash marks a folder entry; folders are only recorded here
                    // and are not compared with local content.
                    if (!Filepath.EndsWith("\\"))
                    {
                        if (System.IO.File.Exists(Filepath))
                        {
                            //Check whether the lmd and size are same
                            FileInfo fi = new FileInfo(Filepath);
                            long localFileSize = fi.Length;

                            // Local time is formatted with the invariant culture in month/day/year
                            // 24-hour form, so it can be compared as text with the host value.
                            string localFileLmd = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                            //if the file sizes and lmd are smae then the skipped file is added to totalskippedsize which will be
                            //subtracted from TotalBackUpSize
                            if ((localFileSize == fileLen) && (receivedLmdFile.Trim() == localFileLmd.Trim()))
                            {
                                if (H2VBackupList.Contains(myPath))
                                {
                                    H2VBackupList.Remove(myPath);
                                }
                                TotalSizeToSkipH2V += localFileSize;
                                RPCViewerDnDLog.WriteLogFile("Skipped file Path : [" + Filepath + "]");
                            }
                            else
                            {
                                //Overwrite is true as true .if the sizes are same but lmds are different
                                ExistingItemDictionary.Add(myPath, true);

                                if (!FileSizeArray.ContainsKey(myPath))
                                {
                                    FileSizeArray.Add(myPath, fileLen);
                                    H2VFileLMDArray.Add(myPath, receivedLmdFile.Trim());
                                }
                 
                            }
                        }
                        else
                        {
                            //The item is not yet present in the viewer
                            if (!FileSizeArray.ContainsKey(myPath))
                            {

                                FileSizeArray.Add(myPath, fileLen);
                                H2VFileLMDArray.Add(myPath, receivedLmdFile.Trim());
                            }
                        }
                    }
                    else
                    {
                        if (!FileSizeArray.ContainsKey(myPath))
                        {
                            FileSizeArray.Add(myPath, fileLen);
                            H2VFileLMDArray.Add(myPath, receivedLmdFile.Trim());
                        }
                    }
                    // Zero-length files are created locally at once, with their directory and host
                    // modification time, because RestoreFromHost returns without calling
                    // StartRestoreEngine when the announced length is below 1.
                    if (fileLen == 0)//Check for Empty file
                    {
                        if (!myPath.EndsWith("\\"))
                        {
                            try
                            {
                                RPCViewerDnDLog.WriteLogFile("empty file path: " + Filepath);
                                // Creation only happens for paths inside LeftSourcePath, checked
                                // with IsInsideDestinationFolder; an existing file is left as it
                                // is.
                                if (!System.IO.File.Exists(Filepath) && IsInsideDestinationFolder(Filepath))
                                {
                                    FileInfo fiNew = new FileInfo(Filepath);
                                    RPCViewerDnDLog.WriteLogFile("empty Folder path: " + fiNew.Directory.FullName);
                                    try
                                    {
                                        if (!fiNew.Exists)
                                        {
                                            System.IO.Directory.CreateDirectory(fiNew.Directory.FullName);
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("Exception @: empty CreateDirectory [" + e1.ToString() + "]");
                                        System.IO.Directory.CreateDirectory(fiNew.Directory.FullName);
                                    }
                                    using (System.IO.File.Create(Filepath))
                                    {
                                        RPCViewerDnDLog.WriteLogFile("empty file created for path: " + Filepath);
                                    }

                                    try
                                    {
                                        // The host time text is split by hand as month/day/year
                                        // and then hours:minutes:seconds; if that layout does not
                                        // parse, the culture-dependent Convert.ToDateTime is tried
                                        // instead.
                                        string[] FileLM = receivedLmdFile.Split(new[] { '/' });
                                        string[] FileLM1 = FileLM[2].Split(null);
                                        string[] FileLM2 = FileLM1[1].Split(new[] { ':' });
                                        DateTime ModTime = new DateTime(Convert.ToInt32(FileLM1[0]), Convert.ToInt32(FileLM[0]), Convert.ToInt32(FileLM[1]), Convert.ToInt32(FileLM2[0]), Convert.ToInt32(FileLM2[1]), Convert.ToInt32(FileLM2[2]));
                                        System.IO.File.SetLastWriteTime(Filepath, ModTime);
                                    }
                                    catch (Exception)
                                    {
                                        System.IO.File.SetLastWriteTime(Filepath, Convert.ToDateTime(receivedLmdFile));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                RPCViewerDnDLog.WriteLogFile("failed to create empty file for path: " + Filepath + ", exception: " + e.ToString());
                                // A failure here ends the whole process in any transfer mode.
                                if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                                {
                                    System.Environment.Exit(0);
                                }
                            }
                        }
                    }
            }
            
            return bDataReceived;
        }
        /// <summary>
        /// Send Backup List and receive the enumerated list
        /// </summary>
        private bool InitiateBackupFromHost(CArchiveList list)
        {
            bool bDataReceived = true;
            bool bRetry = false;
            do
            {
                try
                {
                ExistingItemList.Clear();

                // One exchange: the backup command byte, the path list, the enumerated listing,
                // then an 8-byte total from which skipped bytes are removed; a total of 5000 with
                // 1200 skipped leaves TotalBackupSetSize at 3800. A stop on either side returns
                // false, so H2VRestoreThread does not start the download loop.
                byte[] byteBuffer = new byte[1];
                byteBuffer[0] = RPCConstants.RPC_HFT_CMD_BACKUP;

                // The command byte goes out before the list so the host knows what follows.
                SocketCommunication.GetInstance.Send(byteBuffer, sizeof(byte));

                //Send Backuplist
                if (HostBackupList(list))
                {
                    //Receive enumerated list
                    if (ReceiveEnumeratedItemListFromHost())
                    {
                        //Receive the Size of the item to restore
                        byte[] fileLenArr = new byte[8];
                        SocketCommunication.GetInstance.Receive(ref fileLenArr, sizeof(Int64), 0);

                        //Get length of server response
                        if (fileLenArr != null)
                        {
                            TotalBackupSetSize = BitConverter.ToInt64(fileLenArr, 0);
                            TotalBackupSetSize = TotalBackupSetSize - TotalSizeToSkipH2V;
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("Total size recieved from host: " + TotalBackupSetSize + "Skipped: " + TotalSizeToSkipH2V);
                            }

                        }

                    }
                    else
                        bDataReceived = false; ;
                }
                else
                    bDataReceived = false;
                    bRetry = false;
            }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("exception: " + e.ToString() );
                }
            } while (bRetry);
            return bDataReceived;
        }
        /// <summary>
        /// Allows up to 20 retries: each of the first 20 calls increments the count, closes both
        /// connections, waits 5 s and returns false with Retry set. The 21st call gives up, sets
        /// App.abortFT, shows the retry message, shuts the application down and returns true; both
        /// ref arguments carry the state back to the caller's loop.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {

            if (nRetryCount < 20)
            {
                nRetryCount += 1;
                Retry = true;

                if (handler != null)
                    handler.Close();
                if (webSock != null)
                    webSock.CloseConnection();
                Thread.Sleep(5000);
            }
            else
            {
                Retry = false;
                App.abortFT = true;

                if (handler != null)
                    handler.Close();
                if (webSock != null)
                    webSock.CloseConnection();

                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new MethodInvoker(delegate
                {
                    DnDCenterProgress.Text = "Temporary issue, try again.";
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                }));

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new MethodInvoker(delegate
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));



                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(10);
                timer.Tick += timer_Tick;
                timer.Start();


                return true;
            }

            return false;
        }

        /// <summary>
        /// Downloads the queued host files in their original order: the list is reversed and then
        /// walked from its last index down, so [A, B, C] becomes [C, B, A] and is visited A, B, C.
        /// For each file it may ask before overwriting, checks free space, sends the request and
        /// lets ReceiveCommandFromHost handle the reply; afterwards it sends the end command and,
        /// for newer hosts, waits for a status acknowledgement.
        /// </summary>
        private void StartH2VBackup()
        {
            if (this.H2VBackupList != null)
            {
                this.H2VBackupList.Reverse();
            }
            Stopwatch stopwatch = new Stopwatch();

            bool bEnoughDriveSpace = false;
            string szDirveOrigin = string.Empty ;
            try
            {
                if (this.H2VBackupList.Count > 0)
                {
                    // The drive is the first segment of LeftSourcePath after slashes are
                    // normalised, so "E:\Drop\In" gives "E:", a form DriveInfo accepts.
                    szDirveOrigin = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.Replace('/', '\\').TrimStart(new char[] { '\\' }).Split(new char[] { '\\' })[0];
                    DriveInfo verifyDrive = new DriveInfo(szDirveOrigin);

                    // If the whole remaining set fits, the per-file space checks are skipped.
                    if (verifyDrive.AvailableFreeSpace > TotalBackupSetSize)
                    {
                        bEnoughDriveSpace = true;
                    }
                }
                else if (this.H2VBackupList.Count == 0)
                {
                    // An empty queue, for example when every file matched locally, shows
                    // completion straight away.
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        new MethodInvoker(delegate
                        {
                            DnDProgress.Text = "File transfer successfully completed";
                            DnDFile.Text = "";
                        }));
                        System.Threading.Thread.Sleep(3000);
                    }
                }

            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Exception getting Initial drive data " + e.Message);

            }

            for (int item = H2VBackupList.Count - 1; item >= 0; item--)
            {
                bool bRetry = true;
                bool bResumePending = false;
                do
                {
                    try
                    {
                        if (!App.H2VStop)
                        {
                            if (!bResumePending)
                            {

                                    bool bFileExists = false;
                                    // A missing key leaves bFileExists false, so only files marked
                                    // during the enumeration trigger the prompt.
                                    ExistingItemDictionary.TryGetValue(this.H2VBackupList[item], out bFileExists);

                                    if (bFileExists == true)
                                    {

                                        try
                                        {
                                            Window dlgOwner = null;
                                            // The window owns the prompt only when no transfer
                                            // mode is active.
                                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                                            {
                                                dlgOwner = this;
                                            }
                                            if (RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(dlgOwner,
                                                                                         "There is already a file with the same name [" + this.H2VBackupList[item] + "] in this location. Do you want override it?",MessageBoxButton.YesNo, "CalvaBex") != true)
                                            {
                                                // Declining clears bRetry, which skips both the
                                                // request and the reply handling for this file.
                                                bRetry = false;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // If the owned prompt throws, it is shown again
                                            // without an owner and with Yes, No and Cancel; any
                                            // result other than true skips the file.
                                            if (RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(null,
                                                                "There is already a file with the same name [" + this.H2VBackupList[item] + "] in this location. Do you want override it?", MessageBoxButton.YesNoCancel, "CalvaBex") != true)
                                            {
                                                bRetry = false;
                                            }
                                        }
                                    }

                                if (bRetry)
                                {
                                    if (!bEnoughDriveSpace)
                                    {

                                        RPCViewerDnDLog.WriteLogFile("DRIVE " + szDirveOrigin);

                                        try
                                        {
                                            long llFileSize = 0;

                                            //Get file size
                                            bool bContainsFlag = FileSizeArray.TryGetValue(this.H2VBackupList[item], out llFileSize);

                                            // Only files whose size is known are checked, against
                                            // the free space measured right before each request.
                                            if (bContainsFlag && new DriveInfo(szDirveOrigin).AvailableFreeSpace < llFileSize)
                                            {
                                                try
                                                {
                                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new MethodInvoker(delegate
                                                    {
                                                        Window dlgOwner = null;
                                                        if (!App.dragAndDrop)
                                                        {
                                                            dlgOwner = this;
                                                        }
                                                        if (!App.CopyAndPaste)
                                                        {
                                                            dlgOwner = this;
                                                        }
                                                        RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(dlgOwner,
                                                                                     "Low disk space in destination machine. Free up space and try again.",
                                                                                      MessageBoxButton.OKCancel,
                                                                                      "CalvaBex"
                                                                                     );
                                                        Environment.Exit(0);
                                                        Application.Current.Shutdown();
                                                        this.Close();
                                                    }));
                                                    if (stopwatch.IsRunning)
                                                    {
                                                        stopwatch.Stop();
                                                    }
                                                }
                                                catch (Exception ee1)
                                                {
                                                    RPCViewerDnDLog.WriteLogFile("Exception getting drive data " + ee1.Message);
                                                }
                                                return;
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            RPCViewerDnDLog.WriteLogFile("Exception getting drive data " + e1.Message);
                                        }
                                    }

                                    RPCViewerDnDLog.WriteLogFile("Starting Download for " + this.H2VBackupList[item].ToString());

                                    if (!string.IsNullOrEmpty(this.H2VBackupList[item]))
                                    {
                                        // Request layout: one command byte, then the 4-byte UTF-8
                                        // length and the path, the same framing as the list in
                                        // HostBackupList.
                                        byte[] byteBuffer = new byte[1];

                                        //Start Restore
                                        byteBuffer[0] = RPCConstants.RPC_HFT_CMD_H2VBACKUP;
                                        SocketCommunication.GetInstance.Send(byteBuffer, sizeof(byte));

                                        byte[] preCount = Encoding.UTF8.GetBytes(this.H2VBackupList[item]);
                                        int preLen = preCount.Length;
                                        byte[] strLen = BitConverter.GetBytes(preLen);

                                        SocketCommunication.GetInstance.Send(strLen, sizeof(Int32));
                                        SocketCommunication.GetInstance.Send(preCount, preLen);
                                    }
                                    else
                                        RPCViewerDnDLog.WriteLogFile("H2VBackupList[item] [" + this.H2VBackupList[item] + "]");

                                }
                            }
                            else
                            {

                                // Resume request: the path is kept for StartFTH2V, then the byte
                                // 43 and the length-prefixed path are sent.
                                this.strH2VResumeFilePath = this.H2VBackupList[item];
                                RPCViewerDnDLog.WriteLogFile("Resuming Download for " + this.H2VBackupList[item].ToString());
                                byte[] msg = new byte[1];

                                msg[0] = 43;
                                SocketCommunication.GetInstance.Send(msg, sizeof(byte));
                                byte[] bytes = Encoding.UTF8.GetBytes(this.H2VBackupList[item]);
                                int len1 = bytes.Length;
                                byte[] len = BitConverter.GetBytes(len1);
                                SocketCommunication.GetInstance.Send(len, sizeof(Int32));
                                SocketCommunication.GetInstance.Send(bytes, len1);
                                RPCViewerDnDLog.WriteLogFile("Download from " + bytes.ToString());
                                RPCViewerDnDLog.WriteLogFile("Download from len " + len.ToString());
                            }
                            // ReceiveCommandFromHost reads one command code for this request and
                            // may download the file, create a folder or record a skip.
                            if (bRetry)
                            {
                                ReceiveCommandFromHost(ref stopwatch, this.H2VBackupList[item]);
                            }
                            // Any of the three stop flags, including abortFT set by
                            // ReceiveCommandFromHost for an unknown code, ends both the inner and
                            // the outer loop.
                            if (App.stopFT || App.abortFT || App.H2VStop)
                            {
                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("While loop break...");
                                }
                                break;
                            }
                            bResumePending = false;
                        }
                        else
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("H2V Stop Break...");
                            }
                            break;
                        }

                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException in StartH2VBackup ------" + ex.Message);
                        try
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }
                        catch (Exception)
                        { }
                        // The UnauthorizedAccessException raised by the destination-folder checks
                        // carries "is denied" in its message, so it also reaches this dialog.
                        if (ex.Message.ToString().Contains("denied") == true)
                        {
                            MessageBox.Show("Access is denied.", "Error Copying File or Folder", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        new MethodInvoker(delegate
                        {
                            Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }));
                    }
                    catch (SocketException ex1)
                    {
                        // Socket errors are only logged; with bResumePending false the do loop
                        // ends and the next file is tried.
                        RPCViewerDnDLog.WriteLogFile("Connection Error " + ex1.ToString());
                    }
                    catch (ObjectDisposedException e1)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection Error " + e1.ToString());
                    }
                    catch (System.IO.IOException e1)
                    {
                        // Any I/O error shows the same access dialog and ends the process.
                        RPCViewerDnDLog.WriteLogFile("Exception @ StartH2VBackup" + e1.Message.ToString());
                        MessageBox.Show("Access is denied.", "Error Copying File or Folder", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        new MethodInvoker(delegate
                        {
                            Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }));
                    }
                    catch (Exception e1)
                    {
                        RPCViewerDnDLog.WriteLogFile("Unknown exeption at h2v backup " + e1.ToString());
                        bResumePending = false;
                        // Any other exception ends the process in the transfer modes.
                        if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            System.Environment.Exit(0);
                        }
                    }
                    


                } while (bResumePending);



                if (App.stopFT || App.abortFT || App.H2VStop)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("For Loop Break...");
                    }
                    break;
                }
            }
            if (!App.stopFT && !App.abortFT && !App.H2VStop)
            {
                byte[] msg = new byte[1];
                msg[0] = RPCConstants.RPC_HFT_CMD_FT_END;
                SocketCommunication.GetInstance.Send(msg, sizeof(Byte));

                // Dots are removed from App.hostVersion and the rest is read as one integer; only
                // hosts above 731 send the 4-byte acknowledgement. A reply of 0 leads to the
                // success or partial-failure message, and any other value is logged as a host-side
                // failure.
                if(Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731)
                {                
                    //receive the response
                    byte[] Ftsuccessmsg = new byte[4];
                    RPCViewerDnDLog.WriteLogFile("Waiting for ack from host");
                    SocketCommunication.GetInstance.Receive(ref Ftsuccessmsg, sizeof(Int32), -1);
                    RPCViewerDnDLog.WriteLogFile("got ack from host");
                    if (BitConverter.ToInt32(Ftsuccessmsg, 0) == 0)
                    {
                        // H2VPartialTransferFailure is set by StartRestoreEngine when a chunk
                        // write fails, so a host success can still end with the partial-failure
                        // message.
                        if (App.H2VPartialTransferFailure == false)
                        {
                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                new MethodInvoker(delegate
                                {
                                    DnDProgress.Text = "File transfer successfully completed";
                                    DnDFile.Text = "";                                    
                                }));
                                System.Threading.Thread.Sleep(3000);
                            }

                            RPCViewerDnDLog.WriteLogFile("File transfer successfully completed");
                        }
                        else
                        {
                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                new MethodInvoker(delegate
                                {
                                    DnDCenterProgress.Text = "One or more file(s) didn't transfer sucessfully";
                                    DnDProgress.Text = "One or more file(s) didn't transfer sucessfully";
                                    DnDFile.Text = "";
                                }));
                                System.Threading.Thread.Sleep(2000);
                            }

                            RPCViewerDnDLog.WriteLogFile(" Viewer issue: One or more file(s) didn't transfer successfully");
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }

            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }


            // Plain CopyAndPaste does not close here; the three listed modes end the process
            // through CloseCopyAndPaste.
            if (App.H2VCopyAndPaste || App.dragAndDrop || App.H2VdragAndDrop)
            {
                    CloseCopyAndPaste();
            }

        }

        /// <summary>
        /// Sends the end command and then shuts down and kills the process whether or not the send
        /// succeeded.
        /// </summary>
        public void CloseCopyAndPaste()
        {
            byte[] msg = new byte[1];
            msg[0] = RPCConstants.RPC_HFT_CMD_FT_END;
            try
            {
                SocketCommunication.GetInstance.Send(msg, sizeof(Byte));
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new MethodInvoker(delegate
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
                   this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new MethodInvoker(delegate
                        {
                            Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }));
       
        }

        /// <summary>
        /// Receive the next command from the host and handle it
        /// </summary>
        /// <param name="stopwatch"></param>
        private void ReceiveCommandFromHost(ref Stopwatch stopwatch, string cfilename)
        {
            int cmd = 0;
            RPCViewerDnDLog.WriteLogFile("Waiting for command");
            byte[] recMsg = new byte[4];

            // Reads one 4-byte command code; each case then reads the payload that command
            // carries, so the stream stays in step only when the case consumes all of it.
            SocketCommunication.GetInstance.Receive(ref recMsg, sizeof(Int32), 0);
            if (recMsg != null)
            {
                cmd = BitConverter.ToInt32(recMsg, 0);
            }

            RPCViewerDnDLog.WriteLogFile("Received command " + cmd.ToString());
            switch (cmd)//response code
            {
                case 22://file transfer start
                    if (!stopwatch.IsRunning)
                        stopwatch.Start();

                    // The stopwatch is started only if it is not already running, so later files
                    // continue the same elapsed time.
                    RestoreFromHost(ref stopwatch, cfilename);
                    break;
                case 26://folder restore
                    {

                        if (!CreateNewRemoteFolder())
                        {
                            // A failed folder creation aborts the run; CreateNewRemoteFolder has
                            // already sent the failure reply to the host.
                            App.abortFT = true;
                            return;
                        }
                        break;
                    }
                case 34://User input required
                    bool bMsgResult = false;
                    // The prompt runs on the UI thread through the Dispatcher and blocks this
                    // worker until answered, so bMsgResult is set before the check below.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new MethodInvoker(delegate
                    {
                        Window dlgOwner = null;
                        // Unlike the rule in StartH2VBackup, H2VdragAndDrop is not in this list,
                        // so in that mode the window owns the prompt.
                        if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                        {
                            dlgOwner = this;
                        }
                        bMsgResult = RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBox(dlgOwner, "File exits in Remote Computer. Do you want to overwrite the existing file?", MessageBoxButton.YesNo, "CalvaBex");
                    }));
                    if (bMsgResult)
                    {
                        bool bRetry = false;
                        do
                        {
                            try
                            {
                                // Reply 31 follows a Yes; if the send throws it is retried for as
                                // long as the websocket still reports connected.
                                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(31), sizeof(Int32));
                                bRetry = false;
                            }
                            catch (Exception)
                            {
                                bRetry = webSock.isConnected;
                            }
                        } while (bRetry);
                        {
                            if (!stopwatch.IsRunning)
                                stopwatch.Start();
                            RestoreFromHost(ref stopwatch, cfilename);
                        }
                        break;
                    }
                    bool bRetry1 = false;
                    do
                    {
                        try
                        {
                            // Reply 32 follows a No, with the same retry rule, and nothing is
                            // downloaded.
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(32), sizeof(Int32));
                            bRetry1 = false;
                        }
                        catch (Exception)
                        {
                            bRetry1 = webSock.isConnected;
                        }
                    } while (bRetry1);
                    break;
                // The host skipped this file; the name is logged when known and no payload is
                // read.
                case RPCConstants.RPC_HFT_CMD_H2VSKIP_DELETED://File skipped by the host.
                    if (cfilename != string.Empty)
                    {
                        RPCViewerDnDLog.WriteLogFile(cfilename + " skipped.");
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("a file was skipped.");
                    }
                    break;
                case 36://FT resumed
                    if (!stopwatch.IsRunning)
                        stopwatch.Start();
                    // StartFTH2V uses strH2VResumeFilePath, which the resume branch of
                    // StartH2VBackup set.
                    StartFTH2V(ref stopwatch);
                    break;
                // Code 29 is accepted without reading anything further.
                case 29:
                    break;

                default:
                    // An unknown code sets abortFT, which stops the file loops in StartH2VBackup.
                    App.abortFT = true;
                    RPCViewerDnDLog.WriteLogFile("Unknown Msg Received at ReceiveCommandFromHost: " + cmd.ToString());
                    break;

            }

        }

        /// <summary>
        /// Resume a host to viewer file transfer
        /// </summary>
        /// <param name="stopwatch"></param>
        private void StartFTH2V(ref Stopwatch stopwatch)
        {
            // Reads the file's 8-byte size, a 4-byte length and the modification-time text,
            // rebuilds the local path from strH2VResumeFilePath, tells the host how many bytes the
            // existing temporary file already holds, then appends the rest through
            // StartRestoreEngine.
            byte[] fileLenArr1 = new byte[8];
            SocketCommunication.GetInstance.Receive(ref fileLenArr1, sizeof(Int64), 0);
            long filelen = BitConverter.ToInt64(fileLenArr1, 0);

            byte[] lmdFileArrLenArr = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lmdFileArrLenArr, sizeof(UInt32), 0);

            int lmdFileArrLen = BitConverter.ToInt32(lmdFileArrLenArr, 0);

            byte[] receivedLmdFileArr1 = new byte[lmdFileArrLen];
            SocketCommunication.GetInstance.Receive(ref receivedLmdFileArr1, lmdFileArrLen, 0);

            string receivedLmdFile1 = Encoding.UTF8.GetString(receivedLmdFileArr1, 0, lmdFileArrLen);

            string myPath12 = strH2VResumeFilePath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
            if (myPath12.StartsWith("\\"))
            {
                myPath12 = myPath12.TrimStart('\\');
            }
            string Filepath = string.Empty;
            if (RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + myPath12;
            }
            else
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + "\\" + myPath12;
            }

            // IsInsideDestinationFolder resolves segments such as "..", so a host path that climbs
            // out of LeftSourcePath is refused before any directory is created.
            if (!IsInsideDestinationFolder(Filepath))
            {
                throw new UnauthorizedAccessException("Access to the path '" + Filepath + "' is denied.");
            }

            FileInfo fi = new FileInfo(Filepath);
            if (!fi.Exists)
            {
                // Only the parent directory is created; the file itself is written through its
                // temporary file.
                System.IO.Directory.CreateDirectory(fi.Directory.FullName);
            }

            long resumePosition = 0;
            string filePathIp, TempFilePath;
            //Read resumefile position and set filepointer to that position

            //Replace Special Char from Filename
            filePathIp = Filepath;
            // Listed characters are removed, not replaced, so "E:\Drop\a?b.txt" becomes
            // "E:\Drop\ab.txt"; the colon is not in the list, so the drive prefix survives.
            if ((filePathIp.Contains("\a")) ||
                      (filePathIp.Contains("\b")) ||
                      (filePathIp.Contains("\f")) ||
                      (filePathIp.Contains("\n")) ||
                      (filePathIp.Contains("\r")) ||
                      (filePathIp.Contains("\t")) ||
                      (filePathIp.Contains("\v")) ||
                      (filePathIp.Contains("\0")) ||
                      (filePathIp.Contains("/")) ||
                      (filePathIp.Contains("*")) ||
                      (filePathIp.Contains("?")) ||
                      (filePathIp.Contains("\"")) ||
                      (filePathIp.Contains("<")) ||
                      (filePathIp.Contains(">")) ||
                      (filePathIp.Contains("|")))
            {
                filePathIp = filePathIp.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");

            }
           Filepath= filePathIp;
            // The check runs again on the cleaned string because that is the path that will be
            // written and renamed to.
            if (!IsInsideDestinationFolder(Filepath))
            {
                throw new UnauthorizedAccessException("Access to the path '" + Filepath + "' is denied.");
            }

            // The temporary name is the final path plus ".rpctemp", so "E:\Drop\report.txt"
            // downloads into "E:\Drop\report.txt.rpctemp".
            TempFilePath = Filepath + ".rpctemp";
            if (System.IO.File.Exists(TempFilePath))
            {
                try
                {
                    FileInfo fiTemp = new FileInfo(TempFilePath);
                    // The resume offset is the current length of the temporary file, for example
                    // 4096 if that many bytes arrived earlier; without the file, offset 0 is sent.
                    resumePosition = fiTemp.Length;
                }
                catch (Exception e1)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception while deleting tempfile [" + e1.ToString() + "]");
                    // If the temporary file cannot be inspected, a random name is used instead and
                    // offset 0 is reported.
                    TempFilePath = Filepath + "." + RandomString();
                    resumePosition = 0;
                }
            }
            else
            {
                resumePosition = 0;
            }
            // The offset goes out as 8 bytes in machine byte order.
            byte[] tempSize = BitConverter.GetBytes(resumePosition);
            SocketCommunication.GetInstance.Send(tempSize, sizeof(long));
                // The stopwatch runs for this file and is stopped after StartRestoreEngine
                // returns.
                stopwatch.Start();

                StartRestoreEngine(Filepath, filelen, receivedLmdFile1, TempFilePath, ref stopwatch);

            stopwatch.Stop();
        }

        /// <summary>
        /// Receive the file data from the host and write it to the destination
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="originalSize"></param>
        /// <param name="lmdFile"></param>
        /// <param name="TempFilepath"></param>
        /// <param name="stopwatch"></param>
        private void StartRestoreEngine(string filePath, long originalSize, string lmdFile, string TempFilepath, ref Stopwatch stopwatch)
        {
            string fileNameToDisplay = filePath;
            bool isEmptyFile = false;
            // FileMode.Append positions writes at the end, which continues a resumed temporary
            // file; RestoreFromHost deletes any leftover temporary file first, so a fresh download
            // starts empty.
            FileStream fs = new FileStream(TempFilepath, FileMode.Append, FileAccess.Write);
            try
            {
                while (true)
                {

                    //GET BYTES FROM HOST
                    byte[] initialLenArr = new byte[sizeof(Int32)];
                    // Each chunk starts with its uncompressed length; a value below 1 ends the
                    // file, and -5 also sets App.stopFT so the partial file is discarded and the
                    // outer loops stop.
                    SocketCommunication.GetInstance.Receive(ref initialLenArr, sizeof(Int32), 0);
                    int initialLen = BitConverter.ToInt32(initialLenArr, 0);
                    RPCViewerDnDLog.WriteLogFile("initialLen len: " + initialLen.ToString());
                    if (initialLen < 1)
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("initialLen < 1 :" + initialLen.ToString());
                        }
                        if (initialLen == -5)
                        {
                            App.stopFT = true;
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("stopFT");
                            }
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }


                    byte[] compressedLenArr = new byte[sizeof(Int32)];
                    SocketCommunication.GetInstance.Receive(ref compressedLenArr, sizeof(Int32), 0);
                    // A compressed length of 0 means the chunk was sent uncompressed.
                    int compressedLen = BitConverter.ToInt32(compressedLenArr, 0);
                    RPCViewerDnDLog.WriteLogFile("Compressed len: " + compressedLen.ToString());
                    isEmptyFile = compressedLen == 0;

                    //Compression enabled
                    if (App.connType == 2 || App.connType == 4)
                    {
                        // Connection types 2 and 4 carry no encryption: compressed chunks are read
                        // with compressedLen bytes and raw chunks with initialLen bytes.
                        if (!isEmptyFile)
                        {
                            //Compressed Bytes
                            byte[] cBytes = new byte[compressedLen];
                            SocketCommunication.GetInstance.Receive(ref cBytes, compressedLen, 0);
                            //Decompress data
                            byte[] uncompressedBytes = compressTool.uncompressData(cBytes);
                            if (uncompressedBytes == null)
                            {
                                RPCViewerDnDLog.WriteLogFile("uncompressedBytes is null");
                            }
                            //Write to file
                            if (uncompressedBytes.Length > 0)
                            {
                                try
                                {
                                    // A failed write is recorded in H2VPartialTransferFailure and
                                    // the stream keeps being read, so the framing stays in step
                                    // with the host.
                                    fs.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                }
                                catch (Exception er)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + er.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            //Uncompressed Bytes
                            byte[] rawBytes = new byte[initialLen];
                            SocketCommunication.GetInstance.Receive(ref rawBytes, initialLen, 0);
                            RPCViewerDnDLog.WriteLogFile("decryptedData.Length: " + rawBytes.Length.ToString());
                            //Write to file
                            if (rawBytes.Length > 0)
                            {
                                try
                                {
                                    fs.Write(rawBytes, 0, rawBytes.Length);
                                }
                                catch (Exception er)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + er.Message.ToString());
                                }
                            }
                        }

                    }
                    else
                    {
                        //Decryption enabled
                        int initialEncryptedLen = -1;

                        // Other connection types add a 4-byte encrypted length; the data is
                        // decrypted first and then decompressed unless compressedLen was 0.
                        byte[] headerArr = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref headerArr, sizeof(UInt32), 0);
                        initialEncryptedLen = BitConverter.ToInt32(headerArr, 0);

                        if (!isEmptyFile)
                        {
                            //Encrypted buffer
                            byte[] encryptedBuff = new byte[initialEncryptedLen];
                            SocketCommunication.GetInstance.Receive(ref encryptedBuff, initialEncryptedLen, 0);
                            //Decrypt data
                            byte[] decryptedData = encryptTool.DecryptData(encryptedBuff);
                            //Decompress data
                            byte[] uncompressedBytes = compressTool.uncompressData(decryptedData);

                            //Write to file
                            if (uncompressedBytes.Length > 0)
                            {
                                try
                                {
                                    fs.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                }
                                catch (Exception er)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + er.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            //Encrypted buffer
                            byte[] encryptedBuff = new byte[initialEncryptedLen];
                            SocketCommunication.GetInstance.Receive(ref encryptedBuff, initialEncryptedLen, 0);
                            //Decrypt data
                            byte[] decryptedData = encryptTool.DecryptData(encryptedBuff);

                            //Write to file
                            if (decryptedData.Length > 0)
                            {
                                try
                                {
                                    fs.Write(decryptedData, 0, decryptedData.Length);
                                }
                                catch (Exception er)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + er.Message.ToString());
                                }
                            }
                        }
                    }

                    // Progress counts initialLen, the uncompressed chunk size, whatever form the
                    // chunk took on the wire.
                    UpdateProgress(fileNameToDisplay, initialLen, originalSize, stopwatch.Elapsed, true);
                }



            }
            catch (Exception e)
            {
                // Flush(true) pushes the buffers to disk before the exception is rethrown, so the
                // bytes received so far remain in the temporary file.
                if (fs != null)
                {
                    fs.Flush(true);
                    fs.Close();
                    fs = null;
                }

                RPCViewerDnDLog.WriteLogFile("Exception in RestoreitemForDragAndDrop [" + filePath + "][ " + e.Message.ToString() + "]");
                
                throw e;
            }
            finally
            {
                // The finally block closes the stream on a normal exit as well; fs is set to null
                // in the catch so it is not closed twice.
                if (fs != null)
                {
                    fs.Flush(true);
                    fs.Close();
                    fs = null;
                }
            }
            // On a normal end the temporary file replaces the target; an existing target is made
            // writable and deleted first, because a read-only attribute would block the delete.
            if (!App.stopFT)//code to hanlde -5
            {
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        RPCViewerDnDLog.WriteLogFile("Overwriting Existing file at " + filePath);
                        System.IO.File.SetAttributes(filePath, FileAttributes.Normal);
                        System.IO.File.Delete(filePath);
                        // Directory.Move also moves a single file, which renames the temporary
                        // file onto the final path.
                        System.IO.Directory.Move(TempFilepath, filePath);
                    }
                    catch (Exception e)
                    {
                        RPCViewerDnDLog.WriteLogFile("File deletion failed [" + filePath + "]" + e.ToString());

                        int filenSepIndex = filePath.LastIndexOf("\\");
                        string FileName = filePath.Substring(filenSepIndex + 1);
                        // If the old file cannot be removed, the data is kept beside it with an
                        // "RPC" prefix: "E:\Drop\report.txt" becomes "E:\Drop\RPCreport.txt".
                        string NewFilePath = filePath.Substring(0, filenSepIndex) + "\\RPC" + FileName;

                        RPCViewerDnDLog.WriteLogFile("NewFilePath [" + NewFilePath + "]");
                        System.IO.Directory.Move(TempFilepath, NewFilePath);
                    }
                }
                else
                {
                    System.IO.Directory.Move(TempFilepath, filePath);
                }

                try
                {
                        try
                        {
                            // Same month/day/year then hours:minutes:seconds split as for empty
                            // files, with Convert.ToDateTime as the fallback; if both fail, the
                            // outer catch only logs it.
                            string[] FileLM = lmdFile.Split(new[] { '/' });
                            string[] FileLM1 = FileLM[2].Split(null);
                            string[] FileLM2 = FileLM1[1].Split(new[] { ':' });
                            DateTime ModTime = new DateTime(Convert.ToInt32(FileLM1[0]), Convert.ToInt32(FileLM[0]), Convert.ToInt32(FileLM[1]), Convert.ToInt32(FileLM2[0]), Convert.ToInt32(FileLM2[1]), Convert.ToInt32(FileLM2[2]));
                            System.IO.File.SetLastWriteTime(filePath, ModTime);
                        }
                        catch (Exception)
                        {
                            System.IO.File.SetLastWriteTime(filePath, Convert.ToDateTime(lmdFile));
                        }
                }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("last write for " + filePath + " couldnot be updated updated. Exception: " + e.Message);
                }
            }
            else
            {
                try
                {
                    // After a host stop the partial temporary file is deleted instead of being
                    // renamed.
                    if (System.IO.File.Exists(TempFilepath))
                    {
                        System.IO.File.SetAttributes(TempFilepath, FileAttributes.Normal);
                        System.IO.File.Delete(TempFilepath);
                    }
                }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("Couldn't delete " + TempFilepath + ". Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reads a length-prefixed host folder path, maps it under LeftSourcePath, creates it if
        /// missing, and replies 27 on success or 28 on failure, the latter also setting
        /// App.abortFT.
        /// </summary>
        private bool CreateNewRemoteFolder()
        {
            int myLen = 0;
            byte[] myPath = new byte[1024];

            //Get length of server response
            byte[] msgToRead1 = new byte[4];
            SocketCommunication.GetInstance.Receive(ref msgToRead1, sizeof(Int32), 0);
            myLen = BitConverter.ToInt32(msgToRead1, 0);

            SocketCommunication.GetInstance.Receive(ref myPath, myLen, 0);

            string szMyPath = Encoding.UTF8.GetString(myPath, 0, myLen);
            szMyPath = this.WindowsPath(szMyPath);
            // The folder path is mapped like a file: RightSourcePath is cut, leading backslashes
            // are trimmed, and the rest is joined to LeftSourcePath with one separator.
            string myPath1 = szMyPath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
            string Filepath = string.Empty;
            if (myPath1.StartsWith("\\"))
            {
                myPath1 = myPath1.TrimStart('\\');
            }
            if (RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + myPath1;
            }
            else
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + "\\" + myPath1;
            }

            bool bException = false;
            try
            {
                // A folder outside the destination throws, which lands in the catch and produces
                // the failure reply.
                if (!IsInsideDestinationFolder(Filepath))
                {
                    throw new UnauthorizedAccessException("Access to the path '" + Filepath + "' is denied.");
                }
                if (!System.IO.Directory.Exists(Filepath))
                {
                    System.IO.Directory.CreateDirectory(Filepath);
                }
            }
            catch (Exception)
            {
                bException = true;
            }
            if (!bException)
            {
                byte[] msgToSend = BitConverter.GetBytes(27);
                SocketCommunication.GetInstance.Send(msgToSend, sizeof(Int32));
                return true;

            }
            else
            {
                byte[] msgToSend = BitConverter.GetBytes(28);
                SocketCommunication.GetInstance.Send(msgToSend, sizeof(Int32));
                App.abortFT = true;
                return false;
            }
        }


        /// <summary>
        /// Resolves both paths with GetFullPath and gives each exactly one trailing backslash
        /// before the case-insensitive prefix test, so base "C:\Data" accepts "C:\Data\x.txt" but
        /// not "C:\Data2\x.txt". An empty LeftSourcePath becomes "\", which resolves to the root of
        /// the current drive.
        /// </summary>
        private bool IsInsideDestinationFolder(string path)
        {
            string basePath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath;
            if (string.IsNullOrEmpty(basePath))
            {
                basePath = "\\";
            }
            string fullBase = Path.GetFullPath(basePath).TrimEnd('\\') + "\\";
            string fullPath = Path.GetFullPath(path).TrimEnd('\\') + "\\";
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds six letters: Floor(26 * r + 65) with r in [0, 1) falls in 65 to 90, the codes of
        /// 'A' to 'Z', and the result is lowered, giving names such as "qzkfhe"; a failure returns
        /// "rpctemp1".
        /// </summary>
        private string RandomString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();
                char ch;
                for (int i = 1; i < 7; i++)
                {
                    ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(ch);
                }
                return builder.ToString().ToLower();
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Exception while creating random string [" + e.ToString() + "]");
                return "rpctemp1";
            }
        }

        /// <summary>
        /// Maps a host file to its local target, prepares a fresh temporary file, reads the 8-byte
        /// length the host announces and, for a non-empty file, streams it through
        /// StartRestoreEngine with the modification time recorded during the enumeration.
        /// </summary>
        private void RestoreFromHost(ref Stopwatch stopwatch, string hostFilePath)
        {
            RPCViewerDnDLog.WriteLogFile("H2V: Source filepath: " + hostFilePath);
            string sItem = hostFilePath;
            string myPath1 = string.Empty;

            RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source len: " + RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
            RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source  " + RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath);
            string sItem1 = string.Empty;
            if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
            {
                if (RemoteItemsParentPathList.Count > 0)
                {
                    foreach (string remoteItem in RemoteItemsParentPathList)
                    {
                        //check for remoteitempath in item path 
                        if (hostFilePath.Contains(remoteItem))
                        {
                            sItem1 = hostFilePath.Substring(remoteItem.Length);
                            RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Item Parent Path  " + remoteItem.ToString());
                            break;
                        }
                    }
                }
                else
                {
                    sItem1 = hostFilePath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
                }
            }
            else
            {
                sItem1 = hostFilePath.Substring(RPCViewerDnDUtility.CommonClasses.RPCConstants.RightSourcePath.Length);
            }
            // Leading colons and then leading backslashes are removed, so the relative part does
            // not begin at a root.
            sItem1 = sItem1.TrimStart(':');
            if (sItem1.StartsWith("\\"))
            {
                sItem1 = sItem1.TrimStart('\\');
            }

            try
            {
                if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
                {
                    // With no destination set in the host-to-viewer modes, the user's desktop is
                    // built from the profile root: a Default value of "C:\Users\Default" gives
                    // "C:\Users\" plus the user name plus "\Desktop", which is also stored in
                    // LeftSourcePath.
                    if (string.IsNullOrEmpty(RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.Trim()))
                    {
                        #region "Desktop of the logged in user as destination"

                        string defaultProfileListString = string.Empty;
                        string username = RPCViewerDnDUtility.CommonClasses.Machine.getInstance().getUsername();

                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
                        {
                            defaultProfileListString = key.GetValue("Default").ToString();
                        }
                        string szItem = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath = defaultProfileListString.Substring(0, defaultProfileListString.LastIndexOf('\\')) + "\\" + username + "\\Desktop";

                        RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Construct Source filepath: " + szItem);

                        #endregion
                    }                   
                }
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Exception while getting LoggedinUserDesktop [" + e.ToString() + "]");
            }

            if (string.IsNullOrEmpty(RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.ToString()))
            {                   
                RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source filepath: " + RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath);
            }

            string Filepath = string.Empty;
            if (RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + sItem1;
            }
            else
            {
                Filepath = RPCViewerDnDUtility.CommonClasses.RPCConstants.LeftSourcePath + "\\" + sItem1;
            }

            // Same two-stage containment check as in StartFTH2V: before the directory is created
            // and again after characters are stripped.
            if (!IsInsideDestinationFolder(Filepath))
            {
                throw new UnauthorizedAccessException("Access to the path '" + Filepath + "' is denied.");
            }

            FileInfo fi = new FileInfo(Filepath);
            if (!fi.Exists)
            {
                System.IO.Directory.CreateDirectory(fi.Directory.FullName);
            }

            //Replace Special Char from Filename
            string filePathIp = Filepath;
            if ((filePathIp.Contains("\a")) ||
                      (filePathIp.Contains("\b")) ||
                      (filePathIp.Contains("\f")) ||
                      (filePathIp.Contains("\n")) ||
                      (filePathIp.Contains("\r")) ||
                      (filePathIp.Contains("\t")) ||
                      (filePathIp.Contains("\v")) ||
                      (filePathIp.Contains("\0")) ||
                      (filePathIp.Contains("/")) ||
                      (filePathIp.Contains("*")) ||
                      (filePathIp.Contains("?")) ||
                      (filePathIp.Contains("\"")) ||
                      (filePathIp.Contains("<")) ||
                      (filePathIp.Contains(">")) ||
                      (filePathIp.Contains("|")))
            {
                filePathIp = filePathIp.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
            }
            Filepath = filePathIp;
            if (!IsInsideDestinationFolder(Filepath))
            {
                throw new UnauthorizedAccessException("Access to the path '" + Filepath + "' is denied.");
            }
            RPCViewerDnDLog.WriteLogFile("final path: " + Filepath);


            // A new download starts from an empty temporary file: any leftover one is deleted, and
            // if that fails a random suffix is used instead.
            string TempFilePath = Filepath + ".rpctemp";

            if (System.IO.File.Exists(TempFilePath))
            {
                try
                {
                    System.IO.File.SetAttributes(TempFilePath, FileAttributes.Normal);
                    System.IO.File.Delete(TempFilePath);
                }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("Couldnot delete " + Filepath + "[" + e.ToString() + "]");
                    TempFilePath = Filepath + "." + RandomString();
                }
            }

            {
                //Start RestoreEngine                
                RPCViewerDnDLog.WriteLogFile("RFH Starting Download for " + Filepath);

                byte[] fileLen = new byte[8];
                SocketCommunication.GetInstance.Receive(ref fileLen, sizeof(Int64), 0);
                // The announced length is also kept in m_Size.
                long szFileLen =m_Size = BitConverter.ToInt64(fileLen, 0);
                
                // Lengths below 1 return here without touching the temporary file; zero-length
                // files were already created during the enumeration.
                if (szFileLen < 1)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("fileLen < 1");
                    }
                    return;
                }
                RPCViewerDnDLog.WriteLogFile("RFH Starting Download for fileLen" + szFileLen.ToString());

                string lmdFile = string.Empty;
                m_strLMD = string.Empty;
                // The time text is looked up by host path, the same key the enumeration used to
                // fill H2VFileLMDArray; a missing key yields null.
                H2VFileLMDArray.TryGetValue(sItem, out lmdFile);

                m_strLMD = lmdFile;
                RPCViewerDnDLog.WriteLogFile("RFH Starting Download for lmdFile" + lmdFile);
                StartRestoreEngine(Filepath, szFileLen, lmdFile, TempFilePath, ref stopwatch);
            }
        }

        /// <summary>
        /// Worker entry for downloads: clears the queue, runs the list exchange and, if it
        /// succeeded and no stop or abort is pending, the download loop; any exception ends the
        /// thread with only a log entry.
        /// </summary>
        private void H2VRestoreThread(object obj)
        {
            try
            {
                H2VBackupList.Clear();
                if (InitiateBackupFromHost(m_InputList) !=false)
                {
                    if (!App.abortFT && !App.H2VStop)
                    { 
                        StartH2VBackup();
                    }
                }
                // HostToViewer is cleared whether or not the download ran.
                HostToViewer = false;
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("FT exception " + e.ToString());
            }

        }

        #endregion

        /// <summary>
        /// Turns host-style paths into Windows form. A path with '/' first loses its backslashes
        /// and colons, then slashes become backslashes, leading backslashes are dropped and a colon
        /// is added after the drive name: "//c:/dir/f.txt" becomes "c\dir\f.txt" and then
        /// "c:\dir\f.txt". A single "\" is returned unchanged.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            //if input has '/'. This will be having the format like "//c:/"
            if (filepath.Contains('/'))
            {
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }
            //If Linux style path spearator found, replace it
            filepath = filepath.Replace('/', '\\');

            //if only the path is there no need to proceed
            if (filepath != @"\")
            {
                //trim the begining if a '\\' is there. This will be needed if the input path is comming with ':'
                filepath = filepath.TrimStart('\\');

                // If ':' is in the path, no need to insert it
                if (!filepath.Contains(':'))
                {
                    //other wise insert ':' after drive name
                    int colonpos = filepath.IndexOf('\\');

                    if (colonpos != -1)
                        filepath = filepath.Insert(colonpos, ":");
                    else
                    {
                        //This should be a drive name
                        if (filepath.Length == 1)
                        {
                            // A single character is taken as a drive letter and becomes its root,
                            // so "c" becomes "c:\"; longer names without a backslash stay
                            // unchanged.
                            filepath = filepath.Insert(1, ":");
                            filepath = filepath.Insert(2, @"\");
                        }
                    }
                }
            }
            return filepath;
        }
        #endregion

        #region "Initiate Connection"
        /// <summary>
        /// Protocol handshake: sends the protocol command byte and the 4-byte value 1, then reads a
        /// 4-byte reply. A reply of 0 is treated as a mismatch that shows the retry message,
        /// schedules OnClose after 10 s and returns false; 2 sets App.ISHostMAC; any other value
        /// passes.
        /// </summary>
        private bool AuthenticationForViewerLaunch()
        {
            bool bSuccess = true;

            byte[] msg = new byte[1];
            msg[0] = RPCConstants.RPC_FT_CMD_PROTOCOL;
            SocketCommunication.GetInstance.Send(msg, sizeof(byte));
            Int32 i = 1;

            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(i), sizeof(Int32));
            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Protocol Value [" + i + "]");

            byte[] byteBuffer = new byte[sizeof(Int32)];

            SocketCommunication.GetInstance.Receive(ref byteBuffer, sizeof(Int32), 0);

            int response = BitConverter.ToInt32(byteBuffer, 0);

            if (response == 0)
            {
                App.AuthFailed = true;
                RPCViewerDnDLog.WriteLogFile("Protocol Mismatch");
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new MethodInvoker(delegate
                {
                    DnDCenterProgress.Text = "Temporary issue, try again.";
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                }));
                // A DispatcherTimer ticks on the thread that created it, here the UI thread, once
                // that thread's message loop runs.
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(10);
                timer.Tick += timer_Tick;
                timer.Start();
                bSuccess =  false;
            }
            else
            {
                if (response == 2)
                {
                    App.ISHostMAC = true;
                    RPCViewerDnDLog.WriteLogFile("MAC Host");
                }

                RPCViewerDnDLog.WriteLogFile("FT-Initiator : Protocol Matched");
            }
            return bSuccess;
        }

        /// <summary>
        /// Sends the OS-type command byte and then the byte 1 for this viewer, and stores the
        /// host's one-byte answer in RPC_FT_H_OSTYPE; it returns true whenever it completes.
        /// </summary>
        private bool SendAndReceiveOSType()
        {
            bool bSuccess = true;

            byte[] msg = new byte[1];
            msg[0] = RPCConstants.RPC_FT_CMD_OSTYPE;
            SocketCommunication.GetInstance.Send(msg, sizeof(byte));
            // The same one-byte buffer is reused for the value that follows the command.
            msg[0] = 1;
            SocketCommunication.GetInstance.Send(msg, sizeof(byte));
            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Viewer OS info [" + 1 + "]");

            byte[] byteBuffer = new byte[sizeof(byte)];

            SocketCommunication.GetInstance.Receive(ref byteBuffer, sizeof(byte), 0);

            RPC_FT_H_OSTYPE = byteBuffer[0];

            return bSuccess;
        }
        #endregion
        #region "LanConnection"

        private void InitializeSocketForLan()
        {
        }
        #endregion
        #region "Establish Connection Code"
        /// <summary>
        /// Builds the websocket URL from App settings, adds an HTTP proxy from RPCSettings.ini when
        /// one is configured, creates or reuses the client and waits up to 30 s for it to connect;
        /// on success the client becomes the transport for SocketCommunication and the stop
        /// listener starts.
        /// </summary>
        private void InitializeClientSocketForWebSocket()
        {
            // Both flags are reset first, so a new attempt is not judged by the previous one.
            IsWSConnSuccess = false;
            WSFailed = false;
            string wss = string.Empty;
            RPCViewerDnDLog.WriteLogFile("proxy: " + App.proxy);
            RPCViewerDnDLog.WriteLogFile("pt: " + App.proxyTopic);
            // No proxy address means no connection attempt at all: connType is set and WSFailed is
            // raised without waiting.
            if (App.proxy == string.Empty)
            {
                App.connType = 2;
                WSFailed = true;
                return;
            }
            RPCViewerDnDLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");

            // Each product branch has three URL forms: the topic equals the host description; the
            // owner topic equals the topic or is empty; otherwise the owner goes into token_owner.
            // The product branch only adds helpdesk=yes.
            if (App.strProductname == "Helpdesk")
            {                
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    // The machine id is the escaped host description plus "_ft" and
                    // App.multipleCount; Uri.EscapeDataString keeps spaces or '&' in the
                    // description from breaking the query.
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&helpdesk=yes&token={3}", App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);

                    // Only the part before "&token=" is logged, which keeps the token value out of
                    // the log file; the token is the last parameter in every form.
                    RPCViewerDnDLog.WriteLogFile("[Wss URL - (proxyTopic == hostdesc)] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");

                }
                else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID) == true)
                {
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&helpdesk=yes&token={3}", App.proxyTopic,
                        System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    RPCViewerDnDLog.WriteLogFile("[Wss URL - (OwnerTopicID == proxyTopic) OR (OwnerTopicID == NULL)] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");
                }
                else
                {
                    // token_owner is added only when OwnerTopicID is set and differs from
                    // App.proxyTopic.
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={4}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&helpdesk=yes&token={3}",
                       App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token, OwnerTopicID);
                    RPCViewerDnDLog.WriteLogFile("[Wss URL] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");

                }
            }
            else
            {
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0) 
                {
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&token={3}", 
                        App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);

                    RPCViewerDnDLog.WriteLogFile("[Wss URL - (proxyTopic == hostdesc)] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");
                }
                else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID) == true)
                {
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&token={3}",App.proxyTopic,
                                                            System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token);
                    RPCViewerDnDLog.WriteLogFile("[Wss URL - (OwnerTopicID == proxyTopic) OR (OwnerTopicID == NULL)] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");
                }
                else
                {
                    wss = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={4}&action=connect_to_host_machine&machine_id={1}_ft{2}&auth=true&token={3}",
                              App.proxyTopic, System.Uri.EscapeDataString(App.hostdesc), App.multipleCount, App.token, OwnerTopicID);
                    RPCViewerDnDLog.WriteLogFile("[ Wss URL] [" + wss.Substring(0, wss.IndexOf("&token=")) + "]");
                }
            }
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyip = string.Empty;
            string proxyport = string.Empty;
            string proxyuser = string.Empty;
            string proxypwd = string.Empty;
            string proxyAddTotalWSUrl = string.Empty;

            string proxytype = ini.Read("proxytype", "Proxy Settings");

            if (proxytype == "1" || proxytype == "2")
            {
                proxyip = ini.Read("proxyip", "Proxy Settings");
                proxyport = ini.Read("proxyport", "Proxy Settings");
                proxyuser = ini.Read("username", "Proxy Settings");
                proxypwd = ini.Read("password", "Proxy Settings");

                if (!string.IsNullOrEmpty(proxyip))
                {
                    proxyAddTotalWSUrl = "http://" + proxyip + ":" + proxyport;
                }
            }

            // A still-connected client is kept; a missing or disconnected one is replaced, so a
            // reconnect builds a fresh client with the new URL.
            if (webSock == null)
            {
                webSock = new RPCWebSocketClient(wss, proxyAddTotalWSUrl, proxyuser, proxypwd, false);
                RPCViewerDnDLog.WriteLogFile("new websocket.");
            }
            else if (webSock.isConnected == false)
            {
                webSock = new RPCWebSocketClient(wss, proxyAddTotalWSUrl, proxyuser, proxypwd, false);
                RPCViewerDnDLog.WriteLogFile("websocket reconnection.");
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("old websocket connection.");
            }
            RPCViewerDnDLog.WriteLogFile("Waiting for websocket connection.");

            // One-shot 30-second timer; TimeOutForWS raises WSFailed if the connection has not
            // succeeded, which ends the 150 ms polling loop below.
            System.Threading.Timer wsTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimeOutForWS), null, 30000, -1);
            while (!webSock.isConnected)
            {
                if (WSFailed)
                    break;

                System.Threading.Thread.Sleep(150);
            }

            if (!WSFailed)
            {
                // Disposing the timer once connected keeps the timeout from firing later.
                wsTimer.Dispose();
                IsWSConnSuccess = true;
                RPCViewerDnDLog.WriteLogFile("Websocket connection established.");
                // From here on SocketCommunication routes its Send and Receive calls through this
                // websocket.
                SocketCommunication.GetInstance.SetSocketObject(webSock);
                App.connType = 2;

                // A previous listener is aborted before a new one starts, so an older thread does
                // not keep reading the channel.
                if (SecondConnForLan != null)
                {
                    if (SecondConnForLan.IsAlive == true)
                        SecondConnForLan.Abort();
                }
                SecondConnForLan = new Thread(new ThreadStart(ReceiveForSecondConn));
                if (SecondConnForLan != null)
                {
                    SecondConnForLan.Start();
                    RPCViewerDnDLog.WriteLogFile("Launched Second Connection Thread");
                }
                RPCViewerDnDLog.WriteLogFile("SuiteReconnect: false");
                App.SuiteReconnect = false;
                Connectionestablished = true;

                // The handler is attached only after setup and removes itself when it runs, so one
                // disconnect leads to one close.
                webSock.onDisconnected += webSock_onDisconnected;
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("SuiteReconnect: false - WS Failed");
                App.SuiteReconnect = false;
                Connectionestablished = false;
            }
        }

        /// <summary>
        /// A host-side disconnect closes the websocket and ends the process through OnClose.
        /// </summary>
        private void webSock_onDisconnected(object sender, EventArgs e)
        {
            webSock.onDisconnected -= webSock_onDisconnected;
            if (webSock != null)
            {
                webSock.CloseConnection();
            }
            OnClose();
            RPCViewerDnDLog.WriteLogFile("WebSock Disconnected on host end.");

            RPCViewerDnDLog.WriteLogFile("WebSock Disconnected on host end. Closing FTViewer for copy/paste drag/drop");
           
        }

        /// <summary>
        /// Loops on the secondary channel waiting for one-byte stop codes; code 44 closes the
        /// window without sending a close command back. It leaves the loop when the channel is not
        /// connected or the thread is aborted, and logs any other exception and keeps reading.
        /// </summary>
        private void ReceiveForSecondConn()
        {
            while (true)
            {
                try
                {
                    // The branch follows App.connType: 1 or 3 read the LAN socket, 2 or 4 read the
                    // websocket.
                    if (App.connType == 1 || App.connType == 3)//lan
                    {
                        if (LANSecondSocket.Connected)
                        {
                            byte[] msg = new byte[sizeof(Byte)];
                            RPCViewerDnDLog.WriteLogFile("LAN : Ready to receive data in Second Connection.");

                            // Reads until one full byte has arrived; nCommitted is the offset
                            // already filled, 0 on the first pass.
                            int bytesToRead = sizeof(byte), bytesRead = 0;
                            do
                            {
                                int nCommitted = (sizeof(byte) - bytesToRead);
                                int res = LANSecondSocket.Receive(msg, nCommitted, bytesToRead, SocketFlags.None);
                                bytesToRead -= res;
                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("LAN : R: " + res.ToString() + " TBR: " + bytesToRead.ToString());
                                }
                            } while (bytesToRead > 0);
                            int code = msg[0];
                            // 44 is the only code acted on; anything else is logged and the loop
                            // reads again.
                            if (code == 44)
                            {
                                CloseFTWindow(true);
                                RPCViewerDnDLog.WriteLogFile("Stop request From Host.");
                            }
                            else
                            {
                                RPCViewerDnDLog.WriteLogFile("Unknown Message in second communication");
                            }
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("LAN Second not connected.");
                            break;
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                RPCViewerDnDLog.WriteLogFile("Websock : Ready to receive data in Second Connection.");
                                // The websocket delivers the code as text, which Convert.ToInt32
                                // parses; non-numeric text throws and is only logged.
                                int code = Convert.ToInt32(webSock.RecieveDataAsString(0));
                                if (code == 44)
                                {
                                    CloseFTWindow(true);
                                    RPCViewerDnDLog.WriteLogFile("Stop request From Host.");
                                }
                                else
                                {
                                    RPCViewerDnDLog.WriteLogFile("Unknown type in second conn received.");
                                }
                            }
                            else
                            {
                                RPCViewerDnDLog.WriteLogFile("websock not connected.");
                                break;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    RPCViewerDnDLog.WriteLogFile("Second connection was forcefully closed");
                    // An abort of this thread arrives here and ends the loop.
                    break;
                }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception in ReceiveForSecondConn " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Final teardown: raises bCloseFT, closes both connections, aborts the worker thread, then
        /// shuts down and kills the process from the UI thread; if the teardown throws, the same
        /// shutdown runs from the catch.
        /// </summary>
        private void OnClose()
        {
            try
            {
                bCloseFT = true;
                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                if (ViewerTohostThread != null)
                {
                    if (ViewerTohostThread.IsAlive == true)
                        ViewerTohostThread.Abort();
                }
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new MethodInvoker(delegate
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));

            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            new MethodInvoker(delegate
            {
                RPCViewerDnDLog.WriteLogFile("User cancelled Operation - Closing progress bar window");

                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }));
        }

        /// <summary>
        /// A local close first sends the close command to the host, ignoring send errors; a close
        /// the host requested skips that message.
        /// </summary>
        public void CloseFTWindow(bool bH2VClose = false)
        {
            if (!bH2VClose)
            {
                byte[] msg = new byte[1];
                msg[0] = RPCConstants.RPC_FT_CMD_CLOSE;

                try
                {
                    SocketCommunication.GetInstance.Send(msg, sizeof(Byte));
                }
                catch (Exception)
                {
                }
            }

            OnClose();
        }

        /// <summary>
        /// Fires once on a thread-pool thread 30 s after the connect attempt. WSFailed is raised
        /// before the Dispatcher call because the constructor's connect loop may be holding the UI
        /// thread, and that loop has to see the flag and exit before the message can be drawn.
        /// </summary>
        private void TimeOutForWS(object state)
        {
            if (!IsWSConnSuccess)
            {
                RPCViewerDnDLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new MethodInvoker(delegate
                {
                    DnDCenterProgress.Text = "Temporary issue, try again.";
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                }));

                // The message stays for five seconds before the process exits with code 1.
                System.Threading.Thread.Sleep(5000);
                try
                {
                    Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception)
                {
                }
                try
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Reached when the callback runs after the connection succeeded; it shows the
                // retry message and wires a 10-second DispatcherTimer to timer_Tick.
                RPCViewerDnDLog.WriteLogFile("WebSock Connec Success : timeout check");
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new MethodInvoker(delegate
                {
                    DnDCenterProgress.Text = "Temporary issue, try again.";
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                }));

                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(10);
                timer.Tick += timer_Tick;
                timer.Start();
            }
        }
        #endregion

        #region "TrayIcon Methods"

        /// <summary>
        /// The close button marks the run aborted, with wording by mode, and closes ten seconds
        /// later through timer_Tick.
        /// </summary>
        private void V2HDragDropClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
                if (App.dragAndDrop || App.H2VdragAndDrop)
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
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ V2HDragDropClose_MouseDown [" + ex.ToString() + "]");
            }
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(10);
            timer.Tick += timer_Tick;
            timer.Start();
        }
        /// <summary>
        /// Tick handler shared by the 10-second close timers; OnClose ends the process.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            OnClose();
        }
        private void V2HDragDropClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {


        }

        private void V2HDragDropClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {


        }

        #endregion

        #region "Status Updater"
        /// <summary>
        /// Formats seconds in at most two units: below 60 as seconds, below 3600 as minutes and
        /// seconds, otherwise hours and minutes with the seconds dropped; 125 gives "2 Minute(s) 5
        /// Seconds" and 3725 gives "1 Hour(s) 2 Minute(s)".
        /// </summary>
        public string ConvertTime(long timeValue)
        {
            string szEstimation = string.Empty;
            if (timeValue < 60)
            {
                szEstimation = timeValue.ToString() + " Seconds";
            }
            else
            {
                long remainingSec = timeValue % 60;
                timeValue = timeValue / 60;
                if (timeValue < 60)
                {
                    szEstimation = timeValue.ToString() + " Minute(s) " + remainingSec.ToString() + " Seconds";
                }
                else
                {
                    long remainingMin = timeValue % 60;
                    timeValue = timeValue / 60;
                    szEstimation = timeValue.ToString() + " Hour(s) " + remainingMin.ToString() + " Minute(s)";

                }
            }

            return szEstimation;
        }

        /// <summary>
        /// Called per received chunk with that chunk's size. It adds to CurrentBackedUpSize, picks
        /// one of three displays by progress and elapsed time, writes the percentage and path to
        /// RPCSettings.ini for ShowFileCopyRate, and starts that dialog thread once outside the
        /// viewer-to-host modes.
        /// </summary>
        public void UpdateProgress(string path, long currentSize, long originalSize, TimeSpan time, bool bRestore = false)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    string fileName = string.Empty;
                    // The size is added before any check, so even the first call of a run counts
                    // its chunk.
                    CurrentBackedUpSize = CurrentBackedUpSize + currentSize;
                    App.CurrentPath = path;
                    string DisplayString1 = string.Empty;
                    string DisplayString2 = string.Empty;
                    long percentage = 0;

                    // Elapsed whole seconds built from the TimeSpan parts, the same as truncating
                    // TotalSeconds; 1 day 2 h 3 min 4 s gives 93784.
                    long pastTimesec = time.Seconds +
                                time.Minutes * 60 +
                                time.Hours * 60 * 60 +
                                time.Days * 24 * 60 * 60;
                    // Three cases: below the total with time elapsed shows a percentage, zero
                    // elapsed seconds shows a generic message, and reaching or passing the total
                    // shows 100%.
                    if (CurrentBackedUpSize < TotalBackupSetSize && pastTimesec != 0)
                    {

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        new MethodInvoker(delegate
                        {
                            CenterDropStatus.Visibility = System.Windows.Visibility.Collapsed;
                        }));
                        if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
                        {
                            prevbackupPath = path.Trim();
                        }

                        // The file name is the text after the last backslash; a path without one
                        // is kept whole, because LastIndexOf gives -1 and Substring(0) follows.
                        fileName = path.Substring(path.LastIndexOf('\\') + 1);


                        // Integer percentage, truncated: 1500 of 4000 bytes gives 37, not 37.5.
                        percentage = (CurrentBackedUpSize * 100) / TotalBackupSetSize;

                        string TotalProgress = ConvertSize(CurrentBackedUpSize, TotalBackupSetSize);
                        
                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            if (bRestore)
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = "Receiving Files - " + percentage.ToString() + "%";
                                }
                                else
                                {
                                    DisplayString1 = "Receiving Files - " + percentage.ToString() + "%";
                                }
                            }
                            else
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = "Sending Files - " + percentage.ToString() + "%";
                                }
                                else
                                {
                                    DisplayString1 = "Sending Files - " + percentage.ToString() + "%";
                                }
                            }
                            

                        }
                        DisplayString2 = fileName;

                    }
                    else if (pastTimesec == 0)
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                             new MethodInvoker(delegate
                             {
                                 CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
                             }));
                        }                        
                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            if (bRestore)
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = "Receiving Files...";
                                }
                                else
                                {
                                    DisplayString1 = "Receiving Files...";
                                }
                            }
                            else
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = "Sending Files...";
                                }
                                else
                                {
                                    DisplayString1 = "Sending Files...";
                                }
                            }
                        }
                        DisplayString2 = path.Substring(path.LastIndexOf('\\') + 1);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                             new MethodInvoker(delegate
                             {
                                 CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
                             }));
                        }

                        string str1 = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
                        
                        long pastTime = 1;
                        
                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            if (pastTime > 0)
                            {
                                percentage = 100;
                                string strTimeLeft = ConvertTime(pastTime);
                                string strSizeToShow = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
                                string strCurFile = string.Empty;
                                if (path.Length > 50)
                                {
                                    strCurFile = path.Substring(0, 49) + "...";
                                }
                                else
                                {
                                    strCurFile = path;
                                }
                                if (bRestore)
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = "Receiving -" + percentage.ToString() + "%     Size:" + strSizeToShow + Environment.NewLine + " File path: " + strCurFile + Environment.NewLine + "Time remaining: " + strTimeLeft;
                                    }
                                    else
                                    {
                                        DisplayString1 = "Receiving -" + percentage.ToString() + "%     Size:" + strSizeToShow + Environment.NewLine + " File path: " + strCurFile + Environment.NewLine + "Time remaining: " + strTimeLeft;
                                    }
                                }
                                else
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = "Sending Files -" + percentage.ToString() + "%     Size:" + strSizeToShow + Environment.NewLine + " File path: " + strCurFile + Environment.NewLine + "Time remaining: " + strTimeLeft;
                                    }
                                    else
                                    {
                                        DisplayString1 = "Sending Files -" + percentage.ToString() + "%     Size:" + strSizeToShow + Environment.NewLine + " File path: " + strCurFile + Environment.NewLine + "Time remaining: " + strTimeLeft;
                                    }
                                }
                            }
                            else
                            {
                                if (bRestore)
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = "Receiving Files...";
                                    }
                                    else
                                    {
                                        DisplayString1 = "Receiving Files...";
                                    }
                                }
                                else
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = "Sending Files...";
                                    }
                                    else
                                    {
                                        DisplayString1 = "Sending Files...";
                                    }
                                }
                            }

                            string szTemp = string.Empty;
                            if (fileName.Length > 50)
                            {
                                szTemp = fileName.Substring(0, 49) + "...";
                            }
                            else
                            {
                                szTemp = fileName;
                            }

                            DisplayString2 = szTemp;
                            RPCViewerDnDLog.WriteLogFile("Drag and Drop Transfer Finished");
                        }
                    }


                    try
                    {
                        {
                            if (!string.IsNullOrEmpty(DisplayString1))
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                new MethodInvoker(delegate
                                {
                                    DnDProgress.Text = DisplayString1;
                                    DnDProgress.ToolTip = DisplayString1;
                                    // Text over 50 characters shows its first 49 plus "...", with
                                    // the full text in the tooltip, so a 60-character name appears
                                    // as 52 characters.
                                    if (DisplayString2.Length >50)
                                    {
                                        string szDisplayString = DisplayString2.Substring(0, 49) + "...";
                                        DnDFile.Text = szDisplayString;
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
                    }
                    catch (Exception e)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception updating comments: error " + e.ToString());
                    }
                    IniFile ini = new IniFile("RPCSettings.ini");
                    // The keys carry App.multipleCount, so each instance number keeps its own
                    // entries; ShowFileCopyRate reads the same keys back.
                    ini.Write("DroppedFileTransferRate" + App.multipleCount, percentage.ToString(), "General Settings");
                    ini.Write("DroppedFilePath" + App.multipleCount, path.ToString(), "General Settings");

                    // The native dialog starts once per window and not in the two viewer-to-host
                    // modes.
                    if (bProgressDailog == false && App.dragAndDrop == false && App.CopyAndPaste == false)
                    {                       
                        // The lambda captures the path, but ShowFileCopyRate reads it again from
                        // the INI file when it starts.
                        Thread copyRate = new Thread(() => ShowFileCopyRate(path.ToString()));
                        copyRate.Start();
                        bProgressDailog = true;
                    }


                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception updating comments: error " + ex.ToString());
                }
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new MethodInvoker(delegate
                {
                    CenterDropStatus.Visibility = System.Windows.Visibility.Visible;
                }));
            }            
            return;
        }

        /// <summary>
        /// Runs on its own thread and shows a modal native progress dialog. Once a second it reads
        /// the percentage and path that UpdateProgress wrote to RPCSettings.ini and refreshes the
        /// lines and the bar; a user cancel closes the dialog and ends the process through OnClose.
        /// </summary>
        private void ShowFileCopyRate(string path)
        {
            try
            { 
                IniFile ini = new IniFile("RPCSettings.ini");
                path = ini.Read("DroppedFilePath" + App.multipleCount, "General Settings");

                pd = new NativeProgressDialog();
                pd.Title = "Copying...";
                pd.CancelMessage = "Please wait while the operation is cancelled";
                pd.Maximum = 100;

                string strToPath = path.ToString().TrimEnd('\\');
                int lastindexPos = strToPath.LastIndexOf('\\');
                string strFileName = strToPath.Substring(lastindexPos + 1);
                pd.Line1 = "Copying  " + strFileName;

                string source = string.Empty;
                string tempSource = ini.Read("H2VDroppedFilePath", "General Settings");
                RPCViewerDnDLog.WriteLogFile("RPCConstants.ResumePath: " + tempSource);
                RPCViewerDnDLog.WriteLogFile("RPCConstants.dragDropPath: " + App.dragDropPath);
                RPCViewerDnDLog.WriteLogFile("RPCConstants.CopiedItemsPath: " + App.CopiedItemsPath);

                // The destination line is cut to 90 characters plus "..." when it exceeds 100;
                // later updates cut App.CurrentPath to 95 characters without an ellipsis.
                if (tempSource.ToString().Length > 100)
                {
                    source = tempSource.Substring(0, 90) + "...";
                }
                else
                {
                    source = tempSource;
                }

                pd.Line2 = "To  " + source;

                int percent = 0;

                pd.ShowDialog(NativeProgressDialog.PROGDLG.Modal, NativeProgressDialog.PROGDLG.NoTime, NativeProgressDialog.PROGDLG.Normal);

                while (percent <= 100)
                {
                    Thread.Sleep(1000);
                    string percentage = ini.Read("DroppedFileTransferRate" + App.multipleCount, "General Settings");
                    path = ini.Read("DroppedFilePath" + App.multipleCount, "General Settings");
                    RPCViewerDnDLog.WriteLogFile("strrate" + percentage.ToString() + "CurrentPath [" + App.CurrentPath.ToString() + "]");
                    if (!string.IsNullOrEmpty(percentage))
                    {
                        // An empty entry leaves the previous percent in place.
                        percent = Convert.ToInt32(percentage);
                    }

                   
                    string szCopyPath = path.ToString().TrimEnd('\\');
                    int nCopyIndex = szCopyPath.LastIndexOf('\\');
                    string strFileName1 = szCopyPath.Substring(nCopyIndex + 1);
                    pd.Line1 = "Copying  " + strFileName1;

                    string szCurrentPath = string.Empty;

                    if (App.CurrentPath.ToString().Length > 100)
                    {
                        szCurrentPath = App.CurrentPath.Substring(0, 95);
                    }
                    else
                    {
                        szCurrentPath = App.CurrentPath;
                    }

                    pd.Line2 = "To  " + szCurrentPath;

                    pd.Value = Convert.ToUInt32(percent);


                    if (pd.HasUserCancelled)
                    {
                        RPCViewerDnDLog.WriteLogFile("User cancelled Operation");

                        pd.CloseDialog();
                        OnClose();
                    }                  

                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ ShowFileCopyRate" + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Hides the centre status panel and shows the message in the main text line while clearing
        /// the other two; both updates run on the UI thread.
        /// </summary>
        public void UpdateDnDnCnPErrorMessage(string strErrorMsg)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
            new MethodInvoker(delegate
            {
                CenterDropStatus.Visibility = System.Windows.Visibility.Collapsed;
            }));
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
            new MethodInvoker(delegate
            {
                DnDCenterProgress.Text = strErrorMsg;
                DnDProgress.Text = string.Empty;
                DnDFile.Text = string.Empty;
            }));
        }

        /// <summary>
        /// Lets the window be moved by dragging anywhere on it; DragMove throws
        /// InvalidOperationException if the left button is no longer down, and that is only logged.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ Window_MouseLeftButtonDown [" + ex.ToString() + "]");
            }

        }
    }
}
