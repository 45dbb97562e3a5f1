/*
 * Reads launch parameters into static fields that the rest of the program shares, then lets the
 * WPF application start. The parameters come from the command line when there are exactly four or
 * at least eight arguments. On Windows XP with zero or one argument, they come instead from a
 * command-line string stored in RPCSettings.ini. Each parameter is Base64-decoded by
 * DecryptPasswords and then parsed, and the port is shifted by 33 unless connType is 3. The proxy
 * topic and token are read from an INI section chosen by the ServiceType setting. On the
 * eight-or-more path, a named global mutex keyed on hostdesc and mode stops a second instance for
 * the same host.
 */
using FileBrowser.cs;
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Resources;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Argument count from StartupEventArgs; OnStartup compares it with 0, 1, 4 and 8 to choose
        /// a launch path.
        /// </summary>
        public static int NoOfArguements = 0;
        /// <summary>
        /// Decoded from the first parameter on every launch path.
        /// </summary>
        public static string IP = string.Empty;
        /// <summary>
        /// Holds the decoded port after OnStartup adds 33 when it is nonzero and connType is not 3.
        /// </summary>
        public static int port = 0;
        public static bool IsServer = false;
        /// <summary>
        /// Ends up as one of 0, 1, 2, 3, 4, 5 or 9; which values are reachable depends on the
        /// launch path.
        /// </summary>
        public static int connType = 0;
        /// <summary>
        /// With ServiceType 3, whether this parses as an Int64 decides which INI section supplies
        /// proxyTopic and token.
        /// </summary>
        public static string username = string.Empty;
        /// <summary>
        /// Also appended to the mutex name, so single-instance checking is per host description.
        /// </summary>
        public static string hostdesc = string.Empty;
        public static string hostkey = string.Empty;
        /// <summary>
        /// Read together with token from RPCSettings.ini; an empty result is logged but does not
        /// stop startup.
        /// </summary>
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        /// <summary>
        /// Optional ninth parameter; only the eight-or-more path substitutes a fixed relay host
        /// name when it is empty.
        /// </summary>
        public static string bestProxy = string.Empty;
        /// <summary>
        /// Read from Path.INI on every launch, before any argument is examined.
        /// </summary>
        public static string dataPath = string.Empty;
        /// <summary>
        /// True by default; OnStartup clears it only when the third parameter is 2 and the fourth
        /// is 1 or 2.
        /// </summary>
        public static bool CheckForInsufficientSpace = true;
        /// <summary>
        /// Set for third-parameter values 3 and 4 on the eight-or-more path.
        /// </summary>
        public static bool isDragAndDrop = false;
        public static string DragAndDropPaths = string.Empty;
        public static string HostMacID = string.Empty;
        public static bool V2HPartialTransferFailure = false;
        public static bool H2VPartialTransferFailure = false;
        public static bool abortFT = false;
        public static bool stopFT = false;
        public static bool V2HStopFT = false;
        public static bool ISViewerMAC = false;
        public static bool IsPrintingCompleted = false;
        /// <summary>
        /// Gates the extra diagnostic log lines in OnStartup; false by default and not changed in
        /// this class.
        /// </summary>
        public static bool TestingLogEnable = false;
        /// <summary>
        /// Set for third-parameter values 5 through 8; it also selects the copy-paste mutex prefix.
        /// </summary>
        public static bool bCopyPaste = false;
        public static bool bFipsAlgorithm = false;

        /// <summary>
        /// Values of the product-type byte that GetVersionEx fills in; GetOSName compares against
        /// VER_NT_SERVER to tell server releases from desktop ones.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Sequential layout keeps the fields in the order the Win32 OSVERSIONINFOEX structure
        /// expects, so GetVersionEx writes each value into the matching field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the marshaled size of the structure before the call, so the API knows
            /// which structure version it was given.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            /// <summary>
            /// Marshaled as a fixed inline buffer of 128 characters rather than as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;


            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// The only field GetOSName reads after the call.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Fills the structure passed by reference; the boolean result is not checked by the
        /// caller.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Maps the platform and version numbers from Environment.OSVersion to a display name. It
        /// uses the product type from GetVersionEx only to split server releases from desktop
        /// releases that share version numbers: for example, 6.1 becomes Windows 7, or Windows
        /// Server 2008 R2 when the product type is 3. Any platform or version not listed returns
        /// "UNKNOWN".
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem osInfo = System.Environment.OSVersion;
            // Marshal.SizeOf gives the unmanaged size, which is what the API checks, rather than
            // the managed size.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // An exception from the call is swallowed, and the structure keeps its default zero
            // product type, so the server checks below fall through to the desktop names.
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {

            }
            string OperSysName = "UNKNOWN";

            // Only the Win32Windows and Win32NT platforms are examined; any other platform keeps
            // "UNKNOWN".
            PlatformID platformid = osInfo.Platform;
            switch (platformid)
            {
                case PlatformID.Win32Windows:
                    {
                        // That older family is told apart by minor version alone: 0, 10 and 90,
                        // with any other minor leaving "UNKNOWN".
                        switch (osInfo.Version.Minor)
                        {
                            case 0:
                                OperSysName = "Windows 95";
                                break;
                            case 10:
                                if (osInfo.Version.Revision.ToString() == "2222A")
                                {
                                    OperSysName = "Windows 98 Second Edition";
                                }
                                else
                                {
                                    OperSysName = "Windows 98";
                                }
                                break;
                            case 90:
                                OperSysName = "Windows Me";
                                break;
                        }

                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        // The NT family is split by major version first, then by minor version;
                        // for example, 6.2 leads to Windows 8 or Windows Server 2012.
                        switch (osInfo.Version.Major)
                        {
                            case 3:
                                OperSysName = "Windows NT 3.51";
                                break;
                            case 4:
                                OperSysName = "Windows NT 4.0";
                                break;
                            // Major 5 recognises minors 0, 1 and 2 only; any other minor reaches
                            // the trailing break and stays "UNKNOWN".
                            case 5:
                                if (osInfo.Version.Minor == 0)
                                {
                                    OperSysName = "Windows 2000";
                                    break;
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    OperSysName = "Windows XP";
                                    break;
                                }
                                else if (osInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        // A product type of 3 means a server edition; 1
                                        // (workstation), 2 (domain controller) and 0 (call failed)
                                        // all give the desktop name.
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperSysName = "Windows Server 2003";
                                        else
                                            OperSysName = "Windows XP";
                                    }
                                    catch (System.Exception)
                                    {
                                        OperSysName = "Windows XP";
                                    }
                                    break;
                                }
                                break;
                            // Major 6 recognises minors 0 to 3; a higher minor stays "UNKNOWN".
                            case 6:
                                if (osInfo.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperSysName = "Windows Server 2008";
                                        else
                                            OperSysName = "Windows Vista";
                                    }
                                    catch (System.Exception)
                                    {
                                        OperSysName = "Windows Vista";
                                    }
                                    break;
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperSysName = "Windows Server 2008 R2";
                                        else
                                            OperSysName = "Windows 7";
                                    }
                                    catch (System.Exception)
                                    {
                                        OperSysName = "Windows 7";
                                    }
                                    break;
                                }
                                else if (osInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperSysName = "Windows Server 2012";
                                        else
                                            OperSysName = "Windows 8";
                                    }
                                    catch (System.Exception)
                                    {
                                        OperSysName = "Windows 8";
                                    }
                                    break;
                                }
                                else if (osInfo.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperSysName = "Windows Server 2012 R2";
                                        else
                                            OperSysName = "Windows 8.1";
                                    }
                                    catch (System.Exception)
                                    {
                                        OperSysName = "Windows 8.1";
                                    }
                                    break;
                                }
                                break;
                            // Every 10.x version is reported as Windows 10, with no server check.
                            case 10:
                                OperSysName = "Windows 10";
                                break;
                        }
                        break;
                    }
            }
            return OperSysName;
        }

        /// <summary>
        /// Base64-decodes the input and interprets the bytes as UTF-8, writing the text through the
        /// ref parameter. Convert.FromBase64String throws on null or badly formed input, and
        /// OnStartup does not catch that, so one malformed parameter aborts startup.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            var decval = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(decval);
        }

        /// <summary>
        /// Chooses among three launch paths by argument count: zero or one (Windows XP only, read
        /// from the INI file), exactly four, and eight or more. With two, three, five, six or seven
        /// arguments, only dataPath is set and every other field keeps its default.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            NoOfArguements = e.Args.Length;
            IniFile inifile = new IniFile("Path.INI");
            dataPath = inifile.Read("path", "Path");
            // The variable is reassigned here, so every later Read and Write uses RPCSettings.ini.
            inifile = new IniFile("RPCSettings.ini");
            if (TestingLogEnable)
                RPCFTLog.WriteLogFile("NOA: " + NoOfArguements.ToString());
            if (NoOfArguements == 0 || NoOfArguements == 1)
            {
                if (TestingLogEnable)
                    RPCFTLog.WriteLogFile("OS: " + GetOSName().Trim());
                // Only a result of exactly "Windows XP" takes the INI route; on any other OS, zero
                // or one argument leaves the connection fields at their defaults.
                if (GetOSName().Trim() == "Windows XP")
                {
                    if (TestingLogEnable)
                        RPCFTLog.WriteLogFile("XP");
                    // The stored command line is overwritten with a single space straight after
                    // reading, so the same parameters are not picked up again on the next launch.
                    string ArgvString = inifile.Read("Cmd", "XPCmdline");
                    inifile.Write("Cmd", " ", "XPCmdline");
                    // Element 0 is skipped and parameters start at index 1, so at least nine
                    // pieces means all eight required parameters are present. The cleared value "
                    // " splits into two empty pieces, so a relaunch fails this check and sets
                    // nothing.
                    string[] arguements = ArgvString.Split(' ');
                    if (arguements.Length >= 9)
                    {
                        DecryptPasswords(arguements[1].ToString(), ref IP);
                        string _port = string.Empty;
                        DecryptPasswords(arguements[2].ToString(), ref _port);
                        // Int32.Parse throws on text that is not an integer, such as an empty
                        // decoded value.
                        port = Int32.Parse(_port);
                        string _isServer = string.Empty;
                        DecryptPasswords(arguements[3].ToString(), ref _isServer);
                        if (Int32.Parse(_isServer) == 1)
                        {
                            IsServer = true;
                        }
                        else
                        {
                            IsServer = false;
                        }
                        string _connType = string.Empty;
                        DecryptPasswords(arguements[4].ToString(), ref _connType);
                        // On this path 1, 2, 3 and 5 are kept, and every other value becomes 0.
                        if (Int32.Parse(_connType) == 1)
                        {
                            connType = 1;
                        }
                        else if (Int32.Parse(_connType) == 2)
                        {
                            connType = 2;
                        }
                        else if (Int32.Parse(_connType) == 3)
                        {
                            connType = 3;
                        }
                        else if (Int32.Parse(_connType) == 5)
                        {
                            connType = 5;
                        }
                        else
                        {
                            connType = 0;
                        }
                        // Example: a decoded port of 5000 with connType 1 becomes 5033; with
                        // connType 3 it stays 5000; a port of 0 stays 0 whatever the connType.
                        if (port != 0 && connType != 3)
                        {
                            port = port + 33;
                        }
                        DecryptPasswords(arguements[5].ToString(), ref username);
                        DecryptPasswords(arguements[6].ToString(), ref HostMacID);
                        DecryptPasswords(arguements[7].ToString(), ref hostdesc);
                        DecryptPasswords(arguements[8].ToString(), ref hostkey);
                        // The tenth piece is optional, and this path applies no fallback when it
                        // is missing.
                        if (arguements.Length > 9)
                        {
                            DecryptPasswords(arguements[9].ToString(), ref bestProxy);
                        }
                        // "2" reads HostPT and HostAT from the section named by the Username key
                        // under RegSettings; "1" reads from "RegSettings Instant"; "3" chooses
                        // between those two. Any other value leaves proxyTopic and token empty.
                        string strServiceType = inifile.Read("ServiceType", "General Settings");
                        if (strServiceType.Trim() == "2")
                        {
                            proxyTopic = inifile.Read("HostPT", inifile.Read("Username", "RegSettings")); ;
                            token = inifile.Read("HostAT", inifile.Read("Username", "RegSettings")); ;
                        }
                        else if (strServiceType.Trim() == "1")
                        {
                            proxyTopic = inifile.Read("HostPT", "RegSettings Instant"); ;
                            token = inifile.Read("HostAT", "RegSettings Instant"); ;
                        }
                        else if (strServiceType.Trim() == "3")
                        {
                            try
                            {
                                // The converted value is thrown away; the call only tests whether
                                // username is numeric. For example, "123456" selects the Instant
                                // section, while "abc" throws and selects the registered-user
                                // section.
                                Convert.ToInt64(username);
                                proxyTopic = inifile.Read("HostPT", "RegSettings Instant"); ;
                                token = inifile.Read("HostAT", "RegSettings Instant"); ;
                            }
                            catch (Exception)
                            {
                                proxyTopic = inifile.Read("HostPT", inifile.Read("Username", "RegSettings")); ;
                                token = inifile.Read("HostAT", inifile.Read("Username", "RegSettings")); ;
                            }
                        }
                        // An empty topic is only logged, and startup continues.
                        if (proxyTopic == string.Empty)
                            RPCFTLog.WriteLogFile("Proxy topic not found");
                    }
                }
            }
            // This is a separate if, not an else; with zero or one argument it is false, so the XP
            // values are left as they are.
            if (NoOfArguements == 4)
            {
                // With four arguments, only IP, port, IsServer and connType are set; there is no
                // username, proxy lookup or mutex on this path.
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string _port = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref _port);
                port = Int32.Parse(_port);
                string _isServer = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref _isServer);
                if (Int32.Parse(_isServer) == 1)
                {
                    IsServer = true;
                }
                else
                {
                    IsServer = false;
                }
                string _connType = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref _connType);
                // Here an unlisted value maps to 9 rather than 0, and 5 is not among the listed
                // values.
                if (Int32.Parse(_connType) == 1)
                {
                    connType = 1;
                }
                else if (Int32.Parse(_connType) == 2)
                {
                    connType = 2;
                }
                else if (Int32.Parse(_connType) == 3)
                {
                    connType = 3;
                }
                else if (Int32.Parse(_connType) == 0)
                {
                    connType = 0;
                }
                else
                {
                    connType = 9;
                }
                if (port != 0 && connType != 3)
                {
                    port = port + 33;
                }
            }
            else if (NoOfArguements >= 8)
            {
                // Parameters sit at fixed positions 0 to 7, with an optional ninth at position 8.
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string _port = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref _port);
                port = Int32.Parse(_port);
                string _isServer = string.Empty;
                string _connTypeArg = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref _isServer);
                // The connection type is decoded this early so the third-parameter check below can
                // combine it with the mode.
                DecryptPasswords(e.Args[3].ToString(), ref _connTypeArg);
                // The third argument does more than set IsServer. 1 makes this the server. 2
                // combined with a connType of 1 or 2 turns off the free-space check. 3 and 4
                // set drag-and-drop mode, and 5 to 8 set copy-paste mode. Every value except 1
                // leaves IsServer false.
                if (Int32.Parse(_isServer) == 1)
                {
                    IsServer = true;
                }
                else
                {
                    // Example: third parameter 2 with connection type 1 turns off the space check;
                    // third parameter 2 with connection type 3 drops to the final else instead,
                    // and the check stays on.
                    if ((Int32.Parse(_isServer) == 2) && (Int32.Parse(_connTypeArg) == 1 || Int32.Parse(_connTypeArg) == 2))
                    {
                        CheckForInsufficientSpace = false;
                    }
                    else if (Int32.Parse(_isServer) == 3)
                    {
                        isDragAndDrop = true;
                        RPCFTLog.WriteLogFile("Drag and drop windows");
                    }
                    else if (Int32.Parse(_isServer) == 4)
                    {
                        isDragAndDrop = true;
                        RPCFTLog.WriteLogFile("Drag and drop mac");
                    }
                    else if (Int32.Parse(_isServer) == 5)
                    {
                        bCopyPaste = true;
                        RPCFTLog.WriteLogFile("Copy and Paste Mac");
                    }
                    else if (Int32.Parse(_isServer) == 6)
                    {
                        bCopyPaste = true;

                        RPCFTLog.WriteLogFile("Copy and Paste Windows");
                    }

                    else if (Int32.Parse(_isServer) == 7)
                    {
                        bCopyPaste = true;
                        RPCFTLog.WriteLogFile("Copy and Paste Mac");
                    }
                    else if (Int32.Parse(_isServer) == 8)
                    {
                        bCopyPaste = true;

                        RPCFTLog.WriteLogFile("Copy and Paste Windows");
                    }


                    else
                    {
                        // Also reached for 2 when the connection type is not 1 or 2, and for any
                        // value above 8.
                        IsServer = false;
                    }

                }
                string _connType = string.Empty;
                // connType is decoded from the same argument as _connTypeArg above. On this path
                // 0 maps to 4, and any unlisted value maps to 0.
                DecryptPasswords(e.Args[3].ToString(), ref _connType);
                if (Int32.Parse(_connType) == 1)
                {
                    connType = 1;
                }
                else if (Int32.Parse(_connType) == 2)
                {
                    connType = 2;
                }
                else if (Int32.Parse(_connType) == 3)
                {
                    connType = 3;
                }
                else if (Int32.Parse(_connType) == 4)
                {
                    connType = 4;
                }
                else if (Int32.Parse(_connType) == 0)
                {
                    connType = 4;
                }

                else if (Int32.Parse(_connType) == 5)
                {
                    connType = 5;
                }
                else
                {
                    connType = 0;
                }
                // Same adjustment as the other paths; connType 4, including one mapped from 0,
                // also gets 33 added.
                if (port != 0 && connType != 3)
                {
                    port = port + 33;
                }
                DecryptPasswords(e.Args[4].ToString(), ref username);
                DecryptPasswords(e.Args[5].ToString(), ref HostMacID);
                DecryptPasswords(e.Args[6].ToString(), ref hostdesc);
                DecryptPasswords(e.Args[7].ToString(), ref hostkey);

                if (NoOfArguements > 8)
                {
                    DecryptPasswords(e.Args[8].ToString(), ref bestProxy);
                }
                // Logged before the fallback, so the log shows the decoded value even when it is
                // empty.
                RPCFTLog.WriteLogFile("best Proxy: " + bestProxy);
                // Both a missing ninth argument and an empty decoded value lead to the fixed
                // default relay host.
                if (string.IsNullOrEmpty(bestProxy))
                {
                    bestProxy = "relay1.host.example";
                }
                // Uses the same ServiceType selection as the XP path, but the ServiceType 3
                // branches here also log which choice was made.
                string strServiceType = inifile.Read("ServiceType", "General Settings");
                if (strServiceType.Trim() == "2")
                {
                    proxyTopic = inifile.Read("HostPT", inifile.Read("Username", "RegSettings")); ;
                    token = inifile.Read("HostAT", inifile.Read("Username", "RegSettings")); ;
                }
                else if (strServiceType.Trim() == "1")
                {
                    proxyTopic = inifile.Read("HostPT", "RegSettings Instant"); ;
                    token = inifile.Read("HostAT", "RegSettings Instant"); ;
                }
                else if (strServiceType.Trim() == "3")
                {
                    try
                    {
                        Convert.ToInt64(username);
                        proxyTopic = inifile.Read("HostPT", "RegSettings Instant"); ;
                        token = inifile.Read("HostAT", "RegSettings Instant"); ;
                        RPCFTLog.WriteLogFile("FT host launching for Instant ["+username+"]");
                    }
                    catch (Exception ex)
                    {
                        // The exception text is appended to the log line, which shows why username
                        // was not treated as numeric.
                        RPCFTLog.WriteLogFile("FT host launching for unattended" + ex.ToString());
                        proxyTopic = inifile.Read("HostPT", inifile.Read("Username", "RegSettings")); ;
                        token = inifile.Read("HostAT", inifile.Read("Username", "RegSettings")); ;
                    }
                }
                if (proxyTopic == string.Empty)
                    RPCFTLog.WriteLogFile("Proxy topic not found");
                // The mutex name combines a mode prefix with hostdesc. A print session (connType
                // 5) and a regular session for the same host therefore do not block each other,
                // while a second regular session does. The copy-paste prefix is applied last, so
                // it overrides the print prefix.
                string mutexId = string.Empty;
                if (connType != 5)
                {
                    mutexId = @"Global\BRANOVO" + hostdesc;
                }
                else
                {
                    mutexId = @"Global\PRINTBRANOVO" + hostdesc;
                }
                if (bCopyPaste)
                {
                    mutexId = @"Global\COPYPASTEBRANOVO" + hostdesc;
                }
                bool createNew;
                // The "Global\" prefix puts the name in the machine-wide namespace; createdNew
                // comes back false when any process already holds a mutex with this name.
                var singleton = new Mutex(initiallyOwned: true,
                                              name: mutexId,
                                               createdNew: out createNew);
                if (!createNew)
                {
                    // Another instance already owns this name, so the application shuts down.
                    Shutdown();
                }
                // The Exit handler captures the mutex, which keeps it referenced for the life of
                // the application; closing it at exit frees the name for the next launch.
                Current.Exit += (sender, args) =>
                {
                    singleton.Close();
                };
            }
        }
    }
}
