using System;
using System.Diagnostics;
using System.Windows;
using RPCViewerDnDUtility.CommonClasses;

namespace RPCViewerDnDUtility
{
    /// <summary>
    /// Interaction logic for App.xaml. Every argument is Base64-encoded UTF-8 text:
    /// [0] mode: 1 viewer-to-host drag and drop, 2 viewer-to-host copy and paste,
    ///     3 host-to-viewer drag and drop, 4 host-to-viewer copy and paste;
    /// [1] relay host; [2] host description (the host's machine id); [3] instance counter;
    /// [4] host version ("7.4.0": the digits are compared with 731);
    /// [5] the viewer items ('|'-separated) for modes 1 and 2, the copied host items for 3 and 4
    ///     (the host items themselves are read from RPCSettings.ini, H2VDraggedFilepaths).
    /// </summary>
    public partial class App : Application
    {
        public static string AppDataPath = string.Empty;
        public static string strProductname = string.Empty;
        public static string proxy = string.Empty;
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        public static string hostdesc = string.Empty;
        public static string multipleCount = string.Empty;
        public static string hostVersion = "0";
        public static int connType = 0;
        public static bool dragAndDrop = false;
        public static bool CopyAndPaste = false;
        public static bool H2VdragAndDrop = false;
        public static bool H2VCopyAndPaste = false;
        public static string dragDropPath = string.Empty;
        public static string CopiedItemsPath = string.Empty;
        public static string CurrentPath = string.Empty;
        public static bool TestingLogEnable = false;
        public static bool abortFT = false;
        public static bool stopFT = false;
        public static bool H2VStop = false;
        public static bool H2VPartialTransferFailure = false;
        public static bool SuiteReconnect = false;
        public static bool ISHostMAC = false;
        public static bool AuthFailed = false;

        /// <summary>
        /// Any exception while decoding arguments or reading settings is logged and swallowed, so
        /// the main window still opens with the fields filled in up to the point of failure.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                string fullprocessname = Process.GetCurrentProcess().MainModule.FileName;
                string processName = fullprocessname.Substring(fullprocessname.LastIndexOf('\\') + 1);
                strProductname = processName.ToLower().Contains("helpdesk") ? "Helpdesk" : "RPC";

                IniFile PathINI = new IniFile("Path.INI");
                AppDataPath = PathINI.Read("path", "Path");

                IniFile SettingsFile = new IniFile("RPCSettings.ini");
                if (e.Args.Length >= 6)
                {
                    string mode = string.Empty;
                    DecryptAttribute(e.Args[0], ref mode);
                    dragAndDrop = mode == "1";
                    CopyAndPaste = mode == "2";
                    H2VdragAndDrop = mode == "3";
                    H2VCopyAndPaste = mode == "4";
                    DecryptAttribute(e.Args[1], ref proxy);
                    DecryptAttribute(e.Args[2], ref hostdesc);
                    DecryptAttribute(e.Args[3], ref multipleCount);
                    DecryptAttribute(e.Args[4], ref hostVersion);
                    int version;
                    if (!int.TryParse(hostVersion.Replace(".", "").Trim(), out version))
                    {
                        hostVersion = "0";
                    }
                    if (dragAndDrop || CopyAndPaste)
                    {
                        DecryptAttribute(e.Args[5], ref dragDropPath);
                    }
                    else
                    {
                        DecryptAttribute(e.Args[5], ref CopiedItemsPath);
                    }
                    RPCViewerDnDLog.WriteLogFile("mode [" + mode + "] relay [" + proxy + "] host version [" + hostVersion + "]");

                    // ServiceType picks the settings section for the relay topic and token, as the
                    // host side does: 2 the registered username's section, 1 the instant section, 3
                    // the instant section for a numeric username (DesktopIconClick) and the
                    // registered one otherwise.
                    string ServiceType = SettingsFile.Read("ServiceType", "General Settings").Trim();
                    string regSection = SettingsFile.Read("Username", "RegSettings");
                    long instantId;
                    if (ServiceType == "1" || (ServiceType == "3" && long.TryParse(SettingsFile.Read("Username", "DesktopIconClick"), out instantId)))
                    {
                        regSection = "RegSettings Instant";
                    }
                    if (ServiceType == "1" || ServiceType == "2" || ServiceType == "3")
                    {
                        proxyTopic = SettingsFile.Read("HostPT", regSection);
                        token = SettingsFile.Read("HostAT", regSection);
                    }
                    if (proxyTopic == string.Empty)
                    {
                        RPCViewerDnDLog.WriteLogFile("Proxy topic not found");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception while parsing cmd line arguments [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Arguments are Base64-encoded UTF-8 text; invalid Base64 throws FormatException.
        /// </summary>
        public void DecryptAttribute(string encParam, ref string decParam)
        {
            Byte[] b = Convert.FromBase64String(encParam);
            decParam = System.Text.Encoding.UTF8.GetString(b);
        }
    }
}
