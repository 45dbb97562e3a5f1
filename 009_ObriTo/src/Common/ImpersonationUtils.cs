using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ObriTo.Common
{
    /// <summary>
    /// Starts a process in an interactive user's session by duplicating the token of an explorer
    /// process.
    /// </summary>
    public static class ImpersonationUtils
    {
        private const int SW_SHOW = 5;
        private const Int32 TOKEN_QUERY = 0x8;
        /// <summary>
        /// Zero denotes the local server for WTS calls.
        /// </summary>
        internal static IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        /// <summary>
        /// WTSUserName member of WTS_INFO_CLASS.
        /// </summary>
        internal static int WTS_UserName = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// Implicit values 0 to 3 match the Win32 enumeration, so the order must not change.
        /// </summary>
        private enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        /// <summary>
        /// Values must match Win32 TOKEN_TYPE, where primary is 1.
        /// </summary>
        private enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }

        private const Int32 TOKEN_DUPLICATE = 0x0002;
        private const Int32 TOKEN_ASSIGN_PRIMARY = 0x0001;

        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const int STARTF_FORCEONFEEDBACK = 0x00000040;
        private const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        /// <summary>
        /// Field order and sizes must mirror the Win32 STARTUPINFO layout, and cb carries its
        /// marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
                
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessId;
            public Int32 dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true)]

        private static extern bool

            CreateProcessAsUser(

            IntPtr hToken,
            String lpApplicationName,
            String lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            Int32 dwCreationFlags,
            IntPtr lpEnvironment,

            String lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx", SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            Int32 dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            Int32 ImpersonationLevel,
            Int32 dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        private extern static bool OpenProcessToken(IntPtr ProcessHandle, Int32 DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #region  [GetUsernameofProcess]

        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSQuerySessionInformationW(IntPtr hServer, int SessionId, int WTSInfoClass, out IntPtr ppBuffer, out IntPtr pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        #endregion

        /// <summary>
        /// Returns the new process ID, or 0 when CreateProcessAsUser fails. The executable path is
        /// App.InstallPath followed by Exename.
        /// </summary>
        private static int LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock, int sessionId, string Exename)
        {
            int retValue = 0;
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES saThread = new SECURITY_ATTRIBUTES();
            saProcess.nLength = Marshal.SizeOf(saProcess);
            saThread.nLength = Marshal.SizeOf(saThread);


            STARTUPINFO si = new STARTUPINFO();
            si.cb = Marshal.SizeOf(si);

            //The use of FORCEONFEEDBACK makes sure that we can track the progress of the process we spawn  
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            si.wShowWindow = SW_SHOW;
            if (!CreateProcessAsUser(
                token,
                App.InstallPath + Exename,
                cmdLine,
                ref saProcess,
                ref saThread,
                false,
                CREATE_UNICODE_ENVIRONMENT,
                envBlock,
                null,
                ref si,
                out pi))
            {
                RPCSuiteLog.WriteLogFile("CreateProcessAsUser failed[" + Marshal.GetLastWin32Error() + "]");
            }
            else
            {
                retValue = pi.dwProcessId;
                // Only the ID is kept. The returned handles are closed straight away, which does
                // not end the child.
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
            }
            return retValue;
        }

        private static IDisposable Impersonate(IntPtr token)
        {
            var identity = new WindowsIdentity(token);
            return identity.Impersonate();
        }

        /// <summary>
        /// The process token is opened with TOKEN_DUPLICATE only and then duplicated as a primary
        /// token with full access, which CreateProcessAsUser needs. Returns IntPtr.Zero on failure.
        /// The caller owns and must close the result.
        /// </summary>
        private static IntPtr GetPrimaryToken(Process process)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;

            if (OpenProcessToken(process.Handle, TOKEN_DUPLICATE, ref token))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = Marshal.SizeOf(sa);

                if (!DuplicateTokenEx(
                    token,
                    TOKEN_ALL_ACCESS,
                    ref sa,
                    (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                    (int)TOKEN_TYPE.TokenPrimary,
                    ref primaryToken))
                {
                    RPCSuiteLog.WriteLogFile("DuplicateTokenEx failed[" + Marshal.GetLastWin32Error() + "]");
                }
                CloseHandle(token);
            }
            else
            {
                RPCSuiteLog.WriteLogFile("OpenProcessToken failed[" + Marshal.GetLastWin32Error() + "]");
            }
            return primaryToken;
        }

        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            IntPtr envBlock = IntPtr.Zero;

            //Creates the default environment block for the user.  
            if (!CreateEnvironmentBlock(ref envBlock, token, false))
            {
                RPCSuiteLog.WriteLogFile("CreateEnvironmentBlock failed[" + Marshal.GetLastWin32Error() + "]");
            }
            return envBlock;
        }

        const Int32 TOKEN_IMPERSONATE = 0x00000004;
        const Int32 TOKEN_QUERY_SOURCE = 0x0010;
        const Int32 TOKEN_ADJUST_PRIVILEGES = 0x0020;
        const Int32 TOKEN_ADJUST_GROUPS = 0x0040;
        const Int32 TOKEN_ADJUST_DEFAULT = 0x0080;
        const Int32 TOKEN_ADJUST_SESSIONID = 0x0100;
        const Int32 STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        /// <summary>
        /// 0x000F0000 combined with 0x01 through 0x100 gives 0x000F01FF.
        /// </summary>
        const Int32 TOKEN_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED |
          TOKEN_ASSIGN_PRIMARY |
          TOKEN_DUPLICATE |
          TOKEN_IMPERSONATE |
          TOKEN_QUERY |
          TOKEN_QUERY_SOURCE |
          TOKEN_ADJUST_PRIVILEGES |
          TOKEN_ADJUST_GROUPS |
          TOKEN_ADJUST_DEFAULT |
          TOKEN_ADJUST_SESSIONID;

        /// <summary>
        /// Picks an explorer process, preferring one in the active console session, and launches
        /// with its user's token. Returns the process ID, or 0 when nothing is launched.
        /// </summary>
        public static int LaunchAsCurrentUser(string cmdLine, string ExeName)
        {
            int retValue = 0;
            int retryCount = 0;
            Process p = null;
            try
            {
                var sessionID = WTSGetActiveConsoleSessionId();
                while (true)
                {
                    var targetProcesses = Process.GetProcessesByName("explorer");
                    if (targetProcesses.Length > 1)
                    {
                        RPCSuiteLog.WriteLogFile("Arrayprocess count[" + targetProcesses.Length + "]");
                        // The last match wins. With no explorer in the console session, p stays
                        // null and 0 is returned.
                        foreach (var process in targetProcesses)
                        {
                            if (process.SessionId == sessionID)
                            {
                                p = Process.GetProcessById(process.Id);
                            }
                        }
                        break;
                    }
                    else if (targetProcesses.Length == 0 && retryCount < 11)
                    {
                        retryCount++;
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        // Reached with exactly one explorer, or none after the retries. With none,
                        // Min throws and the catch below falls back.
                        RPCSuiteLog.WriteLogFile("Arrayprocess count After retry count 6 [" + targetProcesses.Length + "]");
                        var pro = Process.GetProcessesByName("explorer");
                        var minimumProcessId = pro.Select(x => x.Id).Min();
                        RPCSuiteLog.WriteLogFile("Minimum Process ID[" + minimumProcessId + "]");
                        p = Process.GetProcessById(minimumProcessId);

                        // More than one here means explorers started since the first snapshot. An
                        // "Administrator" session is preferred, otherwise the first listed process
                        // is used.
                        if (pro.Length == 1)
                        {
                            p = pro[0];
                        }
                        else
                        {
                            foreach (var process in pro)
                            {
                                var buffer = IntPtr.Zero;
                                var bytes = IntPtr.Zero;
                                if (WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, process.SessionId,
                                                                   WTS_UserName, out buffer, out bytes))
                                {
                                    string b = Marshal.PtrToStringUni(buffer);
                                    // WTS allocates the buffer, so it is freed as soon as the
                                    // string has been copied out.
                                    WTSFreeMemory(buffer);
                                    RPCSuiteLog.WriteLogFile("[" + process.Id + "] [Username -" + b + "]");
                                    if (b == "Administrator")
                                    {
                                        p = process;
                                        RPCSuiteLog.WriteLogFile("[" + process.Id + "] [Username -" + b + "]");
                                        break;
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("No Username Found");
                                        p = pro[0];
                                    }
                                }
                            }
                            RPCSuiteLog.WriteLogFile("Arrayprocess count > 1 [" + p.Id + "]");
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Process.GetProcessesByName[" + e.ToString() + "]");
                // Fallback is the first explorer found in any session.
                p = Process.GetProcessesByName("explorer").FirstOrDefault();
            }

            if (p != null)
            {
                IntPtr userToken = GetPrimaryToken(p);
                if (userToken != IntPtr.Zero)
                {
                    IntPtr userEnvBlock = GetEnvironmentBlock(userToken);
                    if (userEnvBlock != IntPtr.Zero)
                    {
                        retValue = LaunchProcessAsUser(cmdLine, userToken, userEnvBlock, p.SessionId, ExeName);

                        // The child has its own copy of the environment, so the block can be freed
                        // after launch.
                        if (!DestroyEnvironmentBlock(userEnvBlock))
                        {
                            RPCSuiteLog.WriteLogFile("DestroyEnvironmentBlock failed[" + Marshal.GetLastWin32Error() + "]");
                        }
                    }

                    CloseHandle(userToken);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Impersonates the user of the first explorer found on the calling thread, and disposing
        /// the result reverts it. Throws when no explorer or no token is available.
        /// </summary>
        public static IDisposable ImpersonateCurrentUser()
        {
            var targetProcess = Process.GetProcessesByName("explorer").FirstOrDefault();
            if (targetProcess != null)
            {
                IntPtr userToken = GetPrimaryToken(targetProcess);
                if (userToken != IntPtr.Zero)
                {
                    return Impersonate(userToken);
                }
            }
            RPCSuiteLog.WriteLogFile("Could not find explorer.exe[" + Marshal.GetLastWin32Error() + "]");
            throw new Exception("Could not find explorer.exe");
        }

    }
}
