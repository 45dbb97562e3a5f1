using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;

namespace ObriTo
{
    /// <summary>
    /// The main window's start, its own chrome, hover and panel handlers, and the members the
    /// other parts of the window share.
    /// </summary>
    public partial class CalvaBexSuit
    {
        /// <summary>The local pipe on which the suite's other programs send their messages.</summary>
        internal const string PIPE_NAME = @"\\.\pipe\CALVABEXSUIT";
        private const string HELP_URL = "https://www.remote-desk.example/help/windows/default.htm";
        private const string Blue = "#145f8e";
        private const byte VER_NT_SERVER = 3;

        private delegate void OnSentMail(bool result);

        private IniFile ini;
        /// <summary>The user agent's name, as the service client sends it.</summary>
        private string AGENT { get { return new ServerCommunicator().AGENT; } }
        private Server m_pipeServer;
        private bool m_exitRequested = false;
        private NotifyIcon notifyIcon;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Shared state

        public string MACID = String.Empty;
        public string Username = String.Empty;
        public bool bSelfCompterOnline = false;
        public bool IgnoreAutoRefresh = false;
        private bool m_isNewAccount = false;
        private bool m_isNewUser = false;
        private string m_currentHostList = String.Empty;
        private string m_viewerUsername = String.Empty;
        private string m_viewerPassword = String.Empty;
        private string hostUserName = String.Empty;
        private string hostPassword = String.Empty;
        private string m_fullData = String.Empty;
        private bool updatingConnectionStatus = false;
        private bool OnlineGridExpanded = false;
        private bool PreferenceLoading = false;
        private bool ignoreUncheck = false;
        private bool EnableInstantAccess = true;
        private bool m_isUAccessSetup = false;
        private string storedSessionIDText = String.Empty;
        private string HostOSVer = String.Empty;
        private int WinOrMac = 0;
        private string _fbUsernameText = String.Empty;
        private string _fbContactNoText = String.Empty;
        private string _fbMsgText = String.Empty;

        public List<HostListData> OnlineList = new List<HostListData>();
        public List<HostListData> InsessionList = new List<HostListData>();
        public List<HostListData> OfflineList = new List<HostListData>();
        public List<HostListData> CompleteHostList = new List<HostListData>();
        private List<string> OnlineHoststryingConnection = new List<string>();
        private Queue<string> ChangeListQueue = new Queue<string>();
        private List<string> StoredUsernameCompleteList = new List<string>();
        private List<string> StoredSessionIDCompleteList = new List<string>();

        /// <summary>Host name to the whiteboard toolbar open for its session.</summary>
        public static Dictionary<string, WhiteBoardToolbar> ViewerWhiteboardToolbarThreadDict = new Dictionary<string, WhiteBoardToolbar>();

        // What the last pipe message carried.
        private string Pipe_HostDesc = String.Empty;
        private string Pipe_Message = String.Empty;
        private string Pipe_Color = String.Empty;
        private string HostDescForUpdate = String.Empty;
        private string HostDescForOLDUpdate = String.Empty;
        private Dictionary<string, string> ToolBarDic = new Dictionary<string, string>();
        private Dictionary<string, bool> HealthDataDic = new Dictionary<string, bool>();
        private Dictionary<string, string> HealthDataStaticDic = new Dictionary<string, string>();
        private Queue<_Jqueue> JsonQue = new Queue<_Jqueue>();
        private Dictionary<string, bool> MultipleMon = new Dictionary<string, bool>();
        private char OStype;
        private Delegate updateCon;

        // Windows the pipe messages open.
        private RPCToolbar rpcToolbar;
        private HealthDataWindow HDObject;
        private Notification.ScreenShotNotification NotificationforScreenshot;
        private PartnerUpgrade RemotePartnerUpgrade;
        private MultipleMonitorMsg MonitorMsg;
        private WhiteBoardToolbar ViewerWhiteboardToolbar;
        private HostDescForAutoEnable RenameComputer;

        private DispatcherTimer timerHostClose;
        private DispatcherTimer timerViewerClose;
        private DispatcherTimer ScreenshotNCloseTimer;

        private Thread SuiteWebsocketForRefreshThread;
        private Thread AccessTokenCheckThread;
        private Thread SuitePingThread;
        private Thread RemoveHostReceiveEventthread;
        private Thread ChangePersonalKeyEventThread;
        private Thread EndSessionReceiveEventthread;
        private Thread RenameReceiveEventthread;
        private Thread SendMessageToHostEventthread;
        private Thread m_UpdateNowThread;
        private Thread m_accMonitorThread;
        private Thread m_credentialMonitorThread;
        private Thread m_uninstallThread;

        private IntPtr _Handle = IntPtr.Zero;
        private IntPtr _Attributes = IntPtr.Zero;

        private string setupUAccessContent = "Set up Unattended Access";
        /// <summary>The text of the set-up button (SetupUAccess).</summary>
        public string SetupUAccessContent
        {
            get { return setupUAccessContent; }
            set { setupUAccessContent = value; OnPropertyChanged("SetupUAccessContent"); }
        }

        private string sessionIDEditText = String.Empty;
        /// <summary>The text of the session id box of instant connect (SessionIdBox).</summary>
        public string SessionIDEditText
        {
            get { return sessionIDEditText; }
            set { sessionIDEditText = value; OnPropertyChanged("SessionIDEditText"); }
        }

        #endregion

        public CalvaBexSuit()
        {
            ini = new IniFile("RPCSettings.ini");
            updateCon = new Action<string, string>(UpdateConnectingMsg);
            InitializeComponent();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #region Start and close

        /// <summary>
        /// Hands the embedded dialogs their parent, puts the tray icon up, starts the local
        /// message pipe and signs in again when the user was signed in at the last exit.
        /// </summary>
        private void MainScreen_Loaded(object sender, RoutedEventArgs e)
        {
            this.RPCMessageBox.SetParent(this);
            this.PersonalKey.SetParent(this);
            this.PromptForHostKey.SetParent(this);
            this.WakeOnLAN.SetParent(this);

            // The user names and session IDs used before, as StartLogin keeps them.
            try
            {
                XElement stored = XElement.Load(App.dataPath + @"StoredValues.xml");
                StoredSessionIDCompleteList.AddRange(stored.Elements("SessionIDs").Elements("sessionID").Select(x => x.Value));
                StoredUsernameCompleteList.AddRange(stored.Elements("Usernames").Elements("Username").Select(x => x.Value));
            }
            catch (Exception)
            {
            }

            notifyIcon = new NotifyIcon(TrayState());
            notifyIcon.openEvent += OpenFromTray;
            notifyIcon.closeEvent += CloseFromTray;
            notifyIcon.enableDisableRPCEvent += EnableDisableFromTray;
            notifyIcon.SendErrorRPCEvent += SendErrorReportFromTray;
            notifyIcon.PreferenceRPCEvent += PreferencesFromTray;
            notifyIcon.UpdateEvent += UpdateFromTray;

            m_pipeServer = new Server(this);
            m_pipeServer.PipeName = PIPE_NAME;
            m_pipeServer.Start();

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                StartLogin(true);
            }
        }

        /// <summary>The tray state for the unattended-access service as the settings record it.</summary>
        private int TrayState()
        {
            string serviceType = ini.Read("ServiceType", "General Settings").Trim();
            if ((serviceType == "2" || serviceType == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                if (ini.Read("InSession", "General Settings") == "1")
                    return (int)CalvaBex_Suite.RPC_STATE.IN_SESSION;
                return (int)CalvaBex_Suite.RPC_STATE.LOGGED_IN;
            }
            return (int)CalvaBex_Suite.RPC_STATE.ERROR;
        }

        private void OpenFromTray(object sender, EventArgs e)
        {
            Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        private void CloseFromTray(object sender, EventArgs e)
        {
            m_exitRequested = true;
            Close();
        }

        /// <summary>Stops the unattended-access service when it runs, starts it when it is set up.</summary>
        private void EnableDisableFromTray(object sender, EventArgs e)
        {
            string serviceType = ini.Read("ServiceType", "General Settings").Trim();
            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                notifyIcon.DisableCalvaBexCService();
                SetEventForDisable();
                notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.DISABLED);
            }
            else if (serviceType == "2" || serviceType == "3")
            {
                StartCalvaBexService();
                notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.LOGGED_IN);
            }
            else
            {
                OpenFromTray(sender, e);
                ConfigureUnAttendedAccess_Click(null, null);
            }
        }

        private void SendErrorReportFromTray(object sender, EventArgs e)
        {
            OpenFromTray(sender, e);
            helpToolStripMenuItem_Click(null, null);
        }

        private void PreferencesFromTray(object sender, EventArgs e)
        {
            OpenFromTray(sender, e);
            settingsToolStripMenuItem_Click(null, null);
        }

        private void UpdateFromTray(object sender, EventArgs e)
        {
            Thread updateThread = new Thread(new ThreadStart(CheckForUpdateVersion));
            updateThread.SetApartmentState(ApartmentState.STA);
            updateThread.Start();
        }

        /// <summary>
        /// Closing the window puts it away in the tray; only the tray's close item ends the
        /// program.
        /// </summary>
        private void MainScreen_Closing(object sender, CancelEventArgs e)
        {
            if (!m_exitRequested && notifyIcon != null)
            {
                e.Cancel = true;
                Hide();
                notifyIcon.ShowOpenCalvaBexButton();
            }
        }

        /// <summary>
        /// Takes the tray icon down and ends the process: the threads that wait on named events
        /// (host messages, uninstall) would keep it alive.
        /// </summary>
        private void MainScreen_Closed(object sender, EventArgs e)
        {
            if (notifyIcon != null)
                notifyIcon.HideNotifyIcon();
            if (m_pipeServer != null)
                m_pipeServer.Stop();
            Environment.Exit(0);
        }

        #endregion

        #region Window chrome

        private void MainScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None there is no title bar, so the window is dragged from any
            // left-button press.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void DockPanelGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the title bar maximises or restores; a single press bubbles up
            // to the window, which drags.
            if (e.ClickCount == 2)
            {
                maximizeToolStripMenuItem_Click(sender, e);
                e.Handled = true;
            }
        }

        private void MainScreen_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The layout follows the window by itself.
        }

        private void MainScreen_LocationChanged(object sender, EventArgs e)
        {
            // The embedded dialogs move with the window.
        }

        private void MainScreen_StateChanged(object sender, EventArgs e)
        {
            toolStripMenuItem4.ToolTip = WindowState == WindowState.Maximized ? "Restore" : "Maximize";
        }

        private void MainScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere else closes the suggestion lists.
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            SessionIDIntellisense.Visibility = Visibility.Collapsed;
        }

        private void MainScreen_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void MainScreen_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void MainScreen_Activated(object sender, EventArgs e)
        {
            // A hand cursor left over from a hover before the window lost focus is dropped.
            if (Mouse.OverrideCursor == Cursors.Hand)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void minimiseToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void maximizeToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disables or enables the window's own controls while one of its embedded dialogs
        /// waits for an answer.
        /// </summary>
        public void DisableEnableControl(bool enable)
        {
            DockPanelGrid.IsEnabled = enable;
            UpperGrid.IsEnabled = enable;
            ContentGrid.IsEnabled = enable;
        }

        private void CollapseTrustedPrompt()
        {
            Trustedwindow_Grid.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Hover and focus

        private void SetHandCursor(bool hand)
        {
            // The wait cursor is never replaced while a request is in progress.
            if (Mouse.OverrideCursor != Cursors.Wait)
                Mouse.OverrideCursor = hand ? Cursors.Hand : Cursors.Arrow;
        }

        private void SetImage(System.Windows.Controls.Image image, string resource)
        {
            image.Source = new BitmapImage(new Uri(resource, UriKind.Relative));
        }

        private void Image_MouseEnter_3(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void Image_MouseLeave_3(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void menu2_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void menu2_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void toolStripMenuItem3_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void toolStripMenuItem3_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void toolStripMenuItem3_GotFocus(object sender, RoutedEventArgs e) { SetHandCursor(false); }
        private void toolStripMenuItem3_LostFocus(object sender, RoutedEventArgs e) { SetHandCursor(false); }

        private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            SetHandCursor(true);
            SetImage(CloseIcon, "/Resources/windows_close-btn-hvr.png");
        }
        private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHandCursor(false);
            SetImage(CloseIcon, "/Resources/windows_close-btn.png");
        }
        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e) { SetImage(CloseIcon, "/Resources/windows_close-btn-hvr.png"); }
        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e) { SetImage(CloseIcon, "/Resources/windows_close-btn.png"); }

        private void optionsToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void optionsToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void optionsToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e) { SetHandCursor(false); }
        private void optionsToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e) { SetHandCursor(false); }

        private void helpToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            SetHandCursor(true);
            SetImage(HelpIcon, "/Resources/helpicon@1x.png");
        }
        private void helpToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHandCursor(false);
            SetImage(HelpIcon, "/Resources/help.png");
        }
        private void helpToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e) { SetImage(HelpIcon, "/Resources/helpicon@1x.png"); }
        private void helpToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e) { SetImage(HelpIcon, "/Resources/help.png"); }

        private void LogoutMenu_GotFocus(object sender, RoutedEventArgs e) { SetHandCursor(false); }
        private void LogoutMenu_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void LogoutMenu_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void LogoutArrow_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void LogoutArrow_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void LoginLabel_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void LoginLabel_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void LoginAccountLabelSelect_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void LoginAccountLabelSelect_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void Image_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void Image_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void RefreshIcon_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void RefreshIcon_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void InstantLabel_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void InstantLabel_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void InstantLabelContent_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void InstantLabelContent_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void AccessInstantlabel_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void AccessInstantlabel_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void AccessInstantLabelContent_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void AccessInstantLabelContent_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void Border_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void Border_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void LoginButton_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void LoginButton_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void EndSessionBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void EndSessionBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void SessionBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void SessionBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void CancelInstantSessionBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void CancelInstantSessionBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void enableRemoteAccess_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void enableRemoteAccess_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void OldUserTextBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void OldUserTextBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void OldUserSignUpTextBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void OldUserSignUpTextBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void UpgradeAccountBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void UpgradeAccountBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void ConnectViaRDP_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void ConnectViaRDP_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void fbSend_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void fbSend_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void fbClose_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void fbClose_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void SetupUAccess_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void SetupUAccess_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        private void EndSessionBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A button that disappears under the mouse gets no MouseLeave.
            if (!EndSessionBtn.IsVisible)
                SetHandCursor(false);
        }

        private void treeSearchBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The host list's context menu is not opened from the search box.
            e.Handled = true;
        }

        #endregion

        #region Links and About

        private void OpenLink(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Unable to open " + url + ": " + ex.Message);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, RoutedEventArgs e) { OpenLink(HELP_URL); }
        private void Help1_MouseDown(object sender, RoutedEventArgs e) { OpenLink(HELP_URL); }
        private void HelpForKey_MouseDown(object sender, MouseButtonEventArgs e) { OpenLink(HELP_URL); }
        private void KnowMore_Click(object sender, RoutedEventArgs e) { OpenLink(HELP_URL); }

        private void AboutCalvaBex_Click(object sender, RoutedEventArgs e)
        {
            DisableEnableControl(false);
            this.RPCMessageBox.AboutCalvaBex();
            DisableEnableControl(true);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            AboutCalvaBex_Click(sender, e);
        }

        /// <summary>The arrow beside the password box signs in like the Login button.</summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoginButton_Click(sender, e);
        }

        #endregion

        #region Windows

        /// <summary>The Windows edition's name, "UNKNOWN" where none is known.</summary>
        private static string GetOSName()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            if (osInfo.Platform != PlatformID.Win32NT)
                return "UNKNOWN";
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
            }
            bool server = osVersionInfo.wProductType == VER_NT_SERVER;
            Version v = osInfo.Version;
            if (v.Major == 3) return "Windows NT 3.51";
            if (v.Major == 4) return "Windows NT 4.0";
            if (v.Major == 5 && v.Minor == 0) return "Windows 2000";
            if (v.Major == 5 && v.Minor == 1) return "Windows XP";
            if (v.Major == 5 && v.Minor == 2) return server ? "Windows Server 2003" : "Windows XP";
            if (v.Major == 6 && v.Minor == 0) return server ? "Windows Server 2008" : "Windows Vista";
            if (v.Major == 6 && v.Minor == 1) return server ? "Windows Server 2008 R2" : "Windows 7";
            if (v.Major == 6 && v.Minor == 2) return server ? "Windows Server 2012" : "Windows 8";
            if (v.Major == 6 && v.Minor == 3) return server ? "Windows Server 2012 R2" : "Windows 8.1";
            if (v.Major == 10) return "Windows 10";
            return "UNKNOWN";
        }

        /// <summary>
        /// True on Windows 10 and later. The version the framework reports stops at 6.2 for
        /// programs without a compatibility manifest, so the registry's own number is read.
        /// </summary>
        private static bool IsWindows10()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    object major = key == null ? null : key.GetValue("CurrentMajorVersionNumber");
                    return major is int && (int)major >= 10;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        #endregion
    }

    /// <summary>One health-data message of a host, queued for its HealthDataWindow.</summary>
    public struct _Jqueue
    {
        public string m_host;
        public string m_json;
    }
}
