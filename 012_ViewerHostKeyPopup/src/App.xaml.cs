using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;
using System.Security.Permissions;
using System.Threading;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private IniFile ini = new IniFile("Path.INI");

        public static string dataPath = String.Empty;
        public static int NoOfArguements = 0;
        public static bool IsHostkeyPopup = false;
        public static string cmdvalue = "2";
        public static bool IsInstallDriver = false;
        public static bool IsSilentInstallDriver = false;
        public static bool IsUnstallDriver = false;
        public static string HostDesc = String.Empty;
        public static bool bLaunchForWeb = false;
        public static string strProductname = String.Empty;
        public static string InstallPath = String.Empty;
        public static string DriverPath;
        public MainWindow vhkp;
        public BlankHostScreenPopUpDialog ObjBhsDialog;
        public HelpDeskAuthenticatePopUp hdap;
        private bool showHelpDeskPrompt = false;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //Get actual install path.
            var appPath = System.Reflection.Assembly.GetExecutingAssembly().Location.TrimEnd('\\');            
            // Strips the file name and trailing backslash from the assembly location, e.g.
            // "C:\A\B\x.exe" gives "C:\A\B". Driver tools are later resolved under this folder.
            InstallPath = appPath.Substring(0, appPath.LastIndexOf('\\') + 1).TrimEnd('\\');

            NoOfArguements = e.Args.Length;
            dataPath = ini.Read("path", "Path");
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            string AppName = exePath.Substring(exePath.LastIndexOf('\\') + 1);
            

            // Only this name is compared case-insensitively. The second name must match in lower
            // case exactly, and any other name leaves strProductname empty.
            if (AppName.ToLower() == "rpchelpdeskviewerhostkeypopup.exe")
            {
                strProductname = "Helpdesk";
            }
            else if (AppName == "viewerhostkeypopup.exe")
            {
                strProductname = "RPC";
            }
            // At least one argument is required, since Args[0] is read unconditionally.
            cmdvalue = e.Args[0];
            
            // To support both driver installtion from singleappwindow and helpdesk installer driver install option as in latest version
            if (cmdvalue == "10" || cmdvalue == "INSTALL")
            {
                IsInstallDriver = true;
                if (cmdvalue == "INSTALL")
                {
                    IsSilentInstallDriver = true;
                }
            }
            if (cmdvalue == "UNINSTALL")
            {
                IsUnstallDriver = true;
            }
            // The second argument is Base64 of UTF-8 text. It becomes HostDesc, which also goes
            // into the mutex name.
            if (NoOfArguements == 2)
            {
                IsHostkeyPopup = false;
                cmdvalue = e.Args[0];
                if (cmdvalue == "web")
                {
                    cmdvalue = "2";
                    bLaunchForWeb = true;
                }
                DecryptPasswords(e.Args[1], ref HostDesc);
            }
            // A single "web" argument maps to mode "2" with the web flag. Any other single
            // argument selects the host key popup.
            if (NoOfArguements == 1 && e.Args[0] == "web")
            {
                cmdvalue = "2";
                bLaunchForWeb = true;
            }
            else if (NoOfArguements == 1)
            {
                IsHostkeyPopup = true;
            }
            else
                cmdvalue = e.Args[0];
            // Mode "11" shows the helpdesk access prompt, unless a driver flag takes priority in
            // StartProcess.
            if (cmdvalue == "11")
            {
                showHelpDeskPrompt = true;
            }            
            bool createdNew;
            // One instance per host description. A second launch with the same HostDesc exits at
            // once, while the first keeps the mutex until its window closes.
            string mutexName = "VHKP"+HostDesc;
            var mutex = new Mutex(true, mutexName, out createdNew);            
            if (createdNew)
            {
                //Call show popup
                StartProcess(e, mutex);
            }
            else
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// The order of the checks matters. "INSTALL" sets both install flags, so the silent branch
        /// must come before the interactive install.
        /// </summary>
        private void StartProcess(StartupEventArgs e, Mutex mutex)
        {
            //only copy files. no window popups
            if (IsSilentInstallDriver)
            {
                // Installs synchronously without showing the dialog and without blanking the
                // screen.
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                ObjBhsDialog.DriverPath = DriverPath;
                ObjBhsDialog.IsUninstallDriver = true;
                try
                {
                    ObjBhsDialog.ExecuteBlankHostScreenDriverInstall(DriverPath, false);
                }
                catch (Exception excep)
                {
                    Log.WriteLogFile("Exception @ silent install [" + excep.ToString() + "]");
                }
                ObjBhsDialog.Closed += (sender2, args) => mutex.Close();
                ObjBhsDialog.Close();
            }
            else if (IsInstallDriver)
            {
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                ObjBhsDialog.DriverPath = DriverPath;
                ObjBhsDialog.Show();
                ObjBhsDialog.Closed += (sender2, args) => mutex.Close();
            }
            else if (IsUnstallDriver)
            {
                // Uninstalls synchronously without showing the dialog.
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                ObjBhsDialog.DriverPath = DriverPath;
                ObjBhsDialog.IsUninstallDriver = true;
                try
                {
                    ObjBhsDialog.ExecuteBlankHostScreenDriverUnInstall(DriverPath);
                }
                catch (Exception excep)
                {
                    Log.WriteLogFile("Exception @ silent uninstall [" + excep.ToString() + "]");
                }
                ObjBhsDialog.Closed += (sender2, args) => mutex.Close();
                ObjBhsDialog.Close();
            }
            else if (showHelpDeskPrompt)
            {
                hdap = new HelpDeskAuthenticatePopUp();
                hdap.Show();
                hdap.Closed += (sender2, args) => mutex.Close();
            }
            else
            {
                vhkp = new MainWindow();
                vhkp.Show();
                vhkp.Closed += (sender2, args) => mutex.Close();
            }
        }

        /// <summary>
        /// Decodes Base64 to UTF-8, e.g. "SG9zdA==" gives "Host". Input that is not Base64 throws
        /// FormatException.
        /// </summary>
        public static void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] bytesDec = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(bytesDec);
        }

    }
}
