using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The start: reads the data folder from Path.INI and shows CalvaBexSuit as the main window.
    /// The static members hold what the windows share for the whole run.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The suite's data folder ([Path] path of Path.INI), with a trailing separator.</summary>
        public static string dataPath = String.Empty;
        /// <summary>The folder of this program, with a trailing separator.</summary>
        public static string InstallPath = String.Empty;
        public static string Version = String.Empty;

        public static bool IsUser = false;
        public static bool IsSuperAdmin = false;
        public static bool IsSubAdmin = false;
        public static bool IsSubUser = false;
        public static bool HasPasswordChanged = false;
        public static bool NewNewAccount = false;
        public static bool bFromtray = false;

        /// <summary>The answer of the last RPCMessageBox prompt.</summary>
        public static bool _result = false;
        /// <summary>What the second-factor window hands back to the sign-in.</summary>
        public static string sRetun2FA = String.Empty;
        public static Dictionary<string, object> oReturn2FA = new Dictionary<string, object>();

        public static string LastReadHostList = String.Empty;
        /// <summary>Host name to state (1 online, 2 in session) of the last full list.</summary>
        public static Dictionary<string, int> OldHostListData = new Dictionary<string, int>();
        /// <summary>Host name to machine type + 1 of the last full list.</summary>
        public static Dictionary<string, int> OldHostMachineTypeData = new Dictionary<string, int>();

        public static string m_LoginPassword = String.Empty;
        public static string UserPlantype = String.Empty;
        public static bool IsWindows7orAbove = Environment.OSVersion.Version >= new Version(6, 1);

        private static readonly Random random = new Random();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            InstallPath = AppDomain.CurrentDomain.BaseDirectory;
            if (!InstallPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                InstallPath += Path.DirectorySeparatorChar;
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            dataPath = new IniFile("Path.INI").Read("path", "Path");
            if (dataPath != String.Empty && !dataPath.EndsWith("\\") && !dataPath.EndsWith("/"))
                dataPath += Path.DirectorySeparatorChar;

            CalvaBexSuit mainWindow = new CalvaBexSuit();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// The signed-in account's type: "1" the account's own user or super admin, "2" a sub
        /// admin, "3" a sub user, "0" before sign-in.
        /// </summary>
        public static string LAccountType()
        {
            if (IsUser || IsSuperAdmin)
                return "1";
            if (IsSubAdmin)
                return "2";
            if (IsSubUser)
                return "3";
            return "0";
        }

        /// <summary>A random string of letters and digits of the given length.</summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder result = new StringBuilder(length);
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    result.Append(chars[random.Next(chars.Length)]);
            }
            return result.ToString();
        }
    }
}
