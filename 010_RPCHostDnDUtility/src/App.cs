/*
 * Turns the command-line arguments into public static fields on App, which the rest of the program
 * reads as shared state. Every argument arrives Base64-encoded and is turned back into UTF-8 text
 * by DecryptAttribute. Startup first sets the product from the process file name and the data path
 * from an INI file. With at least eight arguments it then decodes the connection details, sets the
 * transfer flags and connection type, offsets the port, and picks a proxy topic and token from the
 * settings file according to ServiceType. Any exception is logged and swallowed, so fields set
 * before the failure keep their values and the rest keep their defaults.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using RPCHostDnDUtility.CommonClasses;
using System.IO;
using System.Diagnostics;

namespace RPCHostDnDUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// These statics keep their empty, zero or false defaults when fewer than eight arguments
        /// are passed or when parsing stops early on an exception.
        /// </summary>
        public static string AppDataPath = string.Empty;
        public static string Productname = string.Empty;
        public static int NoOfArguements = 0;
        public static string IP = string.Empty;
        public static int port = 0;
        public static bool IsServer = false;
        public static int connType = 0;
        public static string username = string.Empty;
        public static string hostdesc = string.Empty;
        public static string multipleCount = string.Empty;
        public static string destClickPath = string.Empty;
        public static string hostkey = string.Empty;
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        public static string bestProxy = string.Empty;
        /// <summary>
        /// Starts true and is cleared only for transfer mode 2 with connection type 1 or 2.
        /// </summary>
        public static bool CheckForInsufficientSpace = true;
        public static bool isDragAndDrop = false;
        public static string DragAndDropPaths=string.Empty;
        public static string HostMacID = string.Empty;
        public static bool bCopyPaste = false;
        public static bool ISViewerMAC = false;
        public static bool V2HPartialTransferFailure = false;
        public static bool H2VPartialTransferFailure = false;
        public static string CurrentPath = string.Empty;
        public static string DestinationPath = string.Empty;
        /// <summary>
        /// Startup event handler; everything it does runs inside a single try, so no parse error
        /// escapes to the application.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                string fullprocessname = Process.GetCurrentProcess().MainModule.FileName;
                // Only the file name after the last backslash is compared, ignoring case.
                string processName=fullprocessname.Substring(fullprocessname.LastIndexOf('\\') + 1);
                // If the executable name matches neither known name, Productname stays empty.
                if (processName.ToLower() == "rpchelpdeskfthost.exe")
                {
                    Productname = "Helpdesk";
                }
                else if (processName.ToLower() == "branovo.exe")
                {
                    Productname = "RPC";
                }
                NoOfArguements = e.Args.Length;
                
                // The data path is read whatever the argument count, unlike the settings below.
                CommonClasses.IniFile PathINI = new CommonClasses.IniFile("Path.INI");
                AppDataPath = PathINI.Read("path", "Path");
                
                CommonClasses.IniFile SettingsFile = new CommonClasses.IniFile("RPCSettings.ini");
                // With fewer than eight arguments all decoding and settings lookups are skipped.
                if (NoOfArguements >= 8)
                {
                    //Decrypt0 Encrypted IP
                    DecryptAttribute(e.Args[0].ToString(),ref IP);
                    //Decrypt Encrypted Port
                    string portParam = string.Empty;
                    DecryptAttribute(e.Args[1].ToString(),ref portParam);
                    // int.Parse throws on non-numeric decoded text; the outer catch then leaves
                    // port and every later field at its default.
                    port = int.Parse(portParam);
                    //Decrypt Encrypted isserver
                    string transferMode = string.Empty;
                    DecryptAttribute(e.Args[2].ToString(),ref transferMode);

                    string connTypeParam = string.Empty;
                    DecryptAttribute(e.Args[3].ToString(),ref connTypeParam);

                    // Only the first matching branch applies: mode 1 sets IsServer, 3 and 4 set
                    // isDragAndDrop, and 5 to 8 set bCopyPaste. Mode 2 with a connection type
                    // other than 1 or 2 falls to the final else, as do unknown modes. The mode-2
                    // test parses connTypeParam before connType is assigned, so bad text there
                    // stops parsing here.
                    if (int.Parse(transferMode) == 1)
                    {
                        IsServer = true;
                    }
                    else if (int.Parse(transferMode)==2 && (int.Parse(connTypeParam) == 1 || int.Parse(connTypeParam)==2))
                    {
                        CheckForInsufficientSpace = false;
                    }
                    else if (int.Parse(transferMode) == 3)
                    {
                        isDragAndDrop = true;
                        RPCHostDnDLog.WriteLogFile("Drag and drop windows");
                    }
                    else if (int.Parse(transferMode) == 4)
                    {
                        isDragAndDrop = true;
                        RPCHostDnDLog.WriteLogFile("Drag and drop mac");
                    }
                    else if (int.Parse(transferMode) == 5)
                    {
                        bCopyPaste = true;
                        RPCHostDnDLog.WriteLogFile("Copy and Paste Mac");
                    }
                    else if (int.Parse(transferMode) == 6)
                    {
                        bCopyPaste = true;
                        RPCHostDnDLog.WriteLogFile("Copy and Paste Windows");
                    }
                    else if (int.Parse(transferMode) == 7)
                    {
                        bCopyPaste = true;
                        RPCHostDnDLog.WriteLogFile("Copy and Paste Mac");
                    }
                    else if (int.Parse(transferMode) == 8)
                    {
                        bCopyPaste = true;
                        RPCHostDnDLog.WriteLogFile("Copy and Paste Windows");
                    }
                    else
                    {
                        IsServer = false;
                    }
                    //ConnType
                    if (int.Parse(connTypeParam) == 1)
                    {
                        connType = 1;
                    }
                    else if (int.Parse(connTypeParam) == 2)
                    {
                        connType = 2;
                    }
                    else if (int.Parse(connTypeParam) == 3)
                    {
                        connType = 3;
                    }
                    else if (int.Parse(connTypeParam) == 4)
                    {
                        connType = 4;
                    }
                    else if (int.Parse(connTypeParam) == 0)
                    {
                        connType = 4;
                    }
                    else if (int.Parse(connTypeParam) == 5)
                    {
                        connType = 5;
                    }
                    else
                    {
                        connType = 0;
                    }
                    // The offset uses the mapped connType, so decoded connection type 0 is also
                    // offset. Example: port 5000 with connType 1 becomes 5033, with connType 3 it
                    // stays 5000, and port 0 stays 0.
                    if (port != 0 && connType != 3)
                    {
                        port = port + 33;
                    }
                    //Decrypt Encrypted username
                    DecryptAttribute(e.Args[4].ToString(),ref username);

                    //Decrypt host MAC ID
                    DecryptAttribute(e.Args[5].ToString(),ref HostMacID);

                    //Decrypt hostdesc
                    DecryptAttribute(e.Args[6].ToString(), ref hostdesc);

                    //Decrypt hostKey
                    DecryptAttribute(e.Args[7].ToString(),ref hostkey);
                    // Args[8] is optional; when it is absent, bestProxy stays empty and the
                    // default relay below applies.
                    if (NoOfArguements > 8)
                    {
                        DecryptAttribute(e.Args[8].ToString(), ref bestProxy);
                    }
                    RPCHostDnDLog.WriteLogFile("best Proxy: " + bestProxy);
                    // Args[9] and Args[10] are optional too; when absent, destClickPath and
                    // multipleCount stay empty.
                    if (NoOfArguements > 9)
                    {
                        // The raw encoded argument is logged before decoding.
                        RPCHostDnDLog.WriteLogFile("best Proxy Args[9]: " + e.Args[9].ToString());
                        DecryptAttribute(e.Args[9].ToString(), ref destClickPath);
                        RPCHostDnDLog.WriteLogFile("destClickPath: " + destClickPath.ToString());
                        // A decoded value of "1" means no destination path and is cleared to an
                        // empty string.
                        if (destClickPath == "1")
                        {
                            RPCHostDnDLog.WriteLogFile("destClickPath= null");
                            destClickPath = "";
                        }
                    }
                    if (NoOfArguements > 10)
                    {
                        DecryptAttribute(e.Args[10].ToString(), ref multipleCount);
                    }

                    // multipleCount is logged even when Args[10] was absent, as an empty string.
                    RPCHostDnDLog.WriteLogFile("MCounterString " + multipleCount.ToString());
                    
                    
                    // The fixed default host is used both when Args[8] is missing and when it
                    // decodes to an empty string.
                    if (string.IsNullOrEmpty(bestProxy))
                    {
                        bestProxy = "relay-west.proxy.example";
                    }

                    // Trim lets surrounding whitespace in ServiceType still match. "2" reads
                    // HostPT and HostAT with the Username value from RegSettings as second
                    // argument. "1" reads them from "RegSettings Instant", and "3" chooses between
                    // the two by the username. Any other value leaves proxyTopic and token empty.
                    string ServiceType = SettingsFile.Read("ServiceType", "General Settings");
                    if (ServiceType.Trim() == "2")
                    {
                        proxyTopic = SettingsFile.Read("HostPT", SettingsFile.Read("Username", "RegSettings"));
                        token = SettingsFile.Read("HostAT", SettingsFile.Read("Username", "RegSettings"));
                    }
                    else if (ServiceType.Trim() == "1")
                    {
                        proxyTopic = SettingsFile.Read("HostPT", "RegSettings Instant");
                        token = SettingsFile.Read("HostAT", "RegSettings Instant");
                    }
                    else if (ServiceType.Trim() == "3")
                    {
                        try
                        {
                            // The converted value is discarded; the call only tests whether
                            // username is a whole number. "123456" takes the instant settings,
                            // while text such as "alice" or a number beyond Int64 range throws and
                            // takes the catch path.
                            Convert.ToInt64(username);
                            proxyTopic = SettingsFile.Read("HostPT", "RegSettings Instant");
                            token = SettingsFile.Read("HostAT", "RegSettings Instant");
                            RPCHostDnDLog.WriteLogFile("FT host launching for Instant [" + username + "]");
                        }
                        catch(Exception ex) 
                        {
                            // The exception text is logged, not rethrown, so startup continues
                            // with the other settings section.
                            RPCHostDnDLog.WriteLogFile("FT host launching for unattended" + ex.ToString());
                            proxyTopic = SettingsFile.Read("HostPT", SettingsFile.Read("Username", "RegSettings"));
                            token = SettingsFile.Read("HostAT", SettingsFile.Read("Username", "RegSettings"));
                        }
                    }

                    // An empty proxy topic is only logged; startup still continues with the token
                    // and other fields as they are.
                    if (proxyTopic == string.Empty)
                    {
                        RPCHostDnDLog.WriteLogFile("Proxy topic not found");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception; fields assigned before the failure keep their decoded
                // values.
                RPCHostDnDLog.WriteLogFile("Exception while parsing cmd line arguments [" + ex.ToString() + "]");
            }
        }

       /// <summary>
       /// Plain Base64 decoding followed by UTF-8 interpretation, with no key involved; for example
       /// "MTIz" becomes "123". Invalid Base64 throws FormatException to the caller before decParam
       /// is assigned, so the target keeps its previous value.
       /// </summary>
       public void DecryptAttribute(string encParam, ref string decParam)
        {
            Byte[] b = Convert.FromBase64String(encParam);
            decParam = System.Text.Encoding.UTF8.GetString(b);
        }
    }
}
