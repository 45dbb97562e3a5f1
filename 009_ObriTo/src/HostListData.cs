using System.ComponentModel;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// One computer of the host list, as RPCViewer fills it and the list's item template shows
    /// it. Every change is announced, so a row updates while it is on screen. Strings start
    /// empty and Visibility values collapsed, but for a row's defaults: 50 px high with the
    /// Connect button shown, and the Connect and close-viewer buttons enabled.
    /// </summary>
    public class HostListData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        private string _allowPasswordChange = "";
        public string AllowPasswordChange
        {
            get { return _allowPasswordChange; }
            set { _allowPasswordChange = value; OnPropertyChanged("AllowPasswordChange"); }
        }
        private bool _allowRename;
        public bool AllowRename
        {
            get { return _allowRename; }
            set { _allowRename = value; OnPropertyChanged("AllowRename"); }
        }
        private string _arrowIcon = "";
        public string ArrowIcon
        {
            get { return _arrowIcon; }
            set { _arrowIcon = value; OnPropertyChanged("ArrowIcon"); }
        }
        private string _arrowToolTip = "";
        public string ArrowToolTip
        {
            get { return _arrowToolTip; }
            set { _arrowToolTip = value; OnPropertyChanged("ArrowToolTip"); }
        }
        private string _blockMessage = "";
        public string BlockMessage
        {
            get { return _blockMessage; }
            set { _blockMessage = value; OnPropertyChanged("BlockMessage"); }
        }
        private bool _closeViewerButtonEnable = true;
        public bool CloseViewerButtonEnable
        {
            get { return _closeViewerButtonEnable; }
            set { _closeViewerButtonEnable = value; OnPropertyChanged("CloseViewerButtonEnable"); }
        }
        private bool _connectButtonEnable = true;
        public bool ConnectButtonEnable
        {
            get { return _connectButtonEnable; }
            set { _connectButtonEnable = value; OnPropertyChanged("ConnectButtonEnable"); }
        }
        private string _connectionStatus = "";
        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set { _connectionStatus = value; OnPropertyChanged("ConnectionStatus"); }
        }
        private string _connectionStatusColor = "";
        public string ConnectionStatusColor
        {
            get { return _connectionStatusColor; }
            set { _connectionStatusColor = value; OnPropertyChanged("ConnectionStatusColor"); }
        }
        private string _displayState = "";
        public string DisplayState
        {
            get { return _displayState; }
            set { _displayState = value; OnPropertyChanged("DisplayState"); }
        }
        private string _endSessionIcon = "";
        public string EndSessionIcon
        {
            get { return _endSessionIcon; }
            set { _endSessionIcon = value; OnPropertyChanged("EndSessionIcon"); }
        }
        private string _errorHostKey = "";
        public string ErrorHostKey
        {
            get { return _errorHostKey; }
            set { _errorHostKey = value; OnPropertyChanged("ErrorHostKey"); }
        }
        private string _gridBgColour = "";
        public string GridBgColour
        {
            get { return _gridBgColour; }
            set { _gridBgColour = value; OnPropertyChanged("GridBgColour"); }
        }
        private int _gridHeight = 50;
        public int GridHeight
        {
            get { return _gridHeight; }
            set { _gridHeight = value; OnPropertyChanged("GridHeight"); }
        }
        private string _hDColour = "";
        public string HDColour
        {
            get { return _hDColour; }
            set { _hDColour = value; OnPropertyChanged("HDColour"); }
        }
        private string _hostIPAddress = "";
        public string HostIPAddress
        {
            get { return _hostIPAddress; }
            set { _hostIPAddress = value; OnPropertyChanged("HostIPAddress"); }
        }
        private string _hostKey = "";
        public string HostKey
        {
            get { return _hostKey; }
            set { _hostKey = value; OnPropertyChanged("HostKey"); }
        }
        private string _hostLastAccessEndTime = "";
        public string HostLastAccessEndTime
        {
            get { return _hostLastAccessEndTime; }
            set { _hostLastAccessEndTime = value; OnPropertyChanged("HostLastAccessEndTime"); }
        }
        private string _hostLastAccessStartTime = "";
        public string HostLastAccessStartTime
        {
            get { return _hostLastAccessStartTime; }
            set { _hostLastAccessStartTime = value; OnPropertyChanged("HostLastAccessStartTime"); }
        }
        private string _hostOSDetail = "";
        public string HostOSDetail
        {
            get { return _hostOSDetail; }
            set { _hostOSDetail = value; OnPropertyChanged("HostOSDetail"); }
        }
        private string _hostProxyAddress = "";
        public string HostProxyAddress
        {
            get { return _hostProxyAddress; }
            set { _hostProxyAddress = value; OnPropertyChanged("HostProxyAddress"); }
        }
        private string _hostVersion = "";
        public string HostVersion
        {
            get { return _hostVersion; }
            set { _hostVersion = value; OnPropertyChanged("HostVersion"); }
        }
        private bool _isOnline;
        public bool IsOnline
        {
            get { return _isOnline; }
            set { _isOnline = value; OnPropertyChanged("IsOnline"); }
        }
        private string _machineID = "";
        public string MachineID
        {
            get { return _machineID; }
            set { _machineID = value; OnPropertyChanged("MachineID"); }
        }
        private string _machineIcon = "";
        public string MachineIcon
        {
            get { return _machineIcon; }
            set { _machineIcon = value; OnPropertyChanged("MachineIcon"); }
        }
        private string _machineName = "";
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; OnPropertyChanged("MachineName"); }
        }
        private int _machineOS;
        public int MachineOS
        {
            get { return _machineOS; }
            set { _machineOS = value; OnPropertyChanged("MachineOS"); }
        }
        private int _machineStatus;
        public int MachineStatus
        {
            get { return _machineStatus; }
            set { _machineStatus = value; OnPropertyChanged("MachineStatus"); }
        }
        private Visibility _selfComputer = Visibility.Collapsed;
        public Visibility SelfComputer
        {
            get { return _selfComputer; }
            set { _selfComputer = value; OnPropertyChanged("SelfComputer"); }
        }
        private Visibility _showAnimation = Visibility.Collapsed;
        public Visibility ShowAnimation
        {
            get { return _showAnimation; }
            set { _showAnimation = value; OnPropertyChanged("ShowAnimation"); }
        }
        private Visibility _showArrowIcon = Visibility.Collapsed;
        public Visibility ShowArrowIcon
        {
            get { return _showArrowIcon; }
            set { _showArrowIcon = value; OnPropertyChanged("ShowArrowIcon"); }
        }
        private Visibility _showConnectButton = Visibility.Visible;
        public Visibility ShowConnectButton
        {
            get { return _showConnectButton; }
            set { _showConnectButton = value; OnPropertyChanged("ShowConnectButton"); }
        }
        private Visibility _showConnectionStatus = Visibility.Collapsed;
        public Visibility ShowConnectionStatus
        {
            get { return _showConnectionStatus; }
            set { _showConnectionStatus = value; OnPropertyChanged("ShowConnectionStatus"); }
        }
        private Visibility _showEndSession = Visibility.Collapsed;
        public Visibility ShowEndSession
        {
            get { return _showEndSession; }
            set { _showEndSession = value; OnPropertyChanged("ShowEndSession"); }
        }
        private Visibility _showErrorHostKey = Visibility.Collapsed;
        public Visibility ShowErrorHostKey
        {
            get { return _showErrorHostKey; }
            set { _showErrorHostKey = value; OnPropertyChanged("ShowErrorHostKey"); }
        }
        private Visibility _showKeyButton = Visibility.Collapsed;
        public Visibility ShowKeyButton
        {
            get { return _showKeyButton; }
            set { _showKeyButton = value; OnPropertyChanged("ShowKeyButton"); }
        }
        private Visibility _showSelfKeyButton = Visibility.Collapsed;
        public Visibility ShowSelfKeyButton
        {
            get { return _showSelfKeyButton; }
            set { _showSelfKeyButton = value; OnPropertyChanged("ShowSelfKeyButton"); }
        }
        private Visibility _showState = Visibility.Collapsed;
        public Visibility ShowState
        {
            get { return _showState; }
            set { _showState = value; OnPropertyChanged("ShowState"); }
        }
        private Visibility _showTextBox = Visibility.Collapsed;
        public Visibility ShowTextBox
        {
            get { return _showTextBox; }
            set { _showTextBox = value; OnPropertyChanged("ShowTextBox"); }
        }
        private string _stateColour = "";
        public string StateColour
        {
            get { return _stateColour; }
            set { _stateColour = value; OnPropertyChanged("StateColour"); }
        }
        private bool _supportsIntegratedSound;
        public bool SupportsIntegratedSound
        {
            get { return _supportsIntegratedSound; }
            set { _supportsIntegratedSound = value; OnPropertyChanged("SupportsIntegratedSound"); }
        }
        private string _userTopic = "";
        public string UserTopic
        {
            get { return _userTopic; }
            set { _userTopic = value; OnPropertyChanged("UserTopic"); }
        }
        private Visibility _wOLEnabled = Visibility.Collapsed;
        public Visibility WOLEnabled
        {
            get { return _wOLEnabled; }
            set { _wOLEnabled = value; OnPropertyChanged("WOLEnabled"); }
        }
        private string _wOLString = "";
        public string WOLString
        {
            get { return _wOLString; }
            set { _wOLString = value; OnPropertyChanged("WOLString"); }
        }
    }
}
