using System;
using System.Management;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// This machine's details.
    /// </summary>
    public class Machine
    {
        private static Machine instance;

        public static Machine getInstance()
        {
            if (instance == null)
            {
                instance = new Machine();
            }
            return instance;
        }

        /// <summary>
        /// The name (without domain) of the user signed in at the console, or this process's user
        /// when none is reported.
        /// </summary>
        public string getUsername()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        string name = item["UserName"] as string;
                        if (!string.IsNullOrEmpty(name))
                        {
                            return name.Substring(name.LastIndexOf('\\') + 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ getUsername [" + e.Message + "]");
            }
            return Environment.UserName;
        }
    }
}
