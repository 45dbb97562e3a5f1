using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Principal;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for BlankHostScreenPopUpDialog.xaml
    /// </summary>
    public partial class BlankHostScreenPopUpDialog : Window
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        public IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        public uint WM_SYSCOMMAND = 0x0112;
        public int SC_MONITORPOWER = 0xF170;

        private IniFile ini = new IniFile("RPCSettings.ini");

        public bool IsUninstallDriver;
        public string DriverPath;
        public BlankHostScreenPopUpDialog()
        {
            InitializeComponent();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLogFile("BlankHostScreenPopUpDialog Continue_Click");

            ProgressGrid.Visibility = Visibility.Visible;
            ContinueButton.Visibility = Visibility.Hidden;
            CancelButton.Visibility = Visibility.Hidden;

            // Runs the Devcon steps off the UI thread so the progress bar keeps animating. Closing
            // the window must therefore go back through the Dispatcher.
            Thread thread = new Thread(InstallDriver);

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void InstallDriver()
        {
            Log.WriteLogFile("BlankHostScreenPopUpDialog InstallDriver");
            
            try
            {
                ExecuteBlankHostScreenDriverInstall(DriverPath, true);
                //This should be set to 1 only if installation is from the applaunch and not done automatically
                ini.Write("InstallDisplayDriver", "1", "General Settings");
            }
            catch (Exception excep)
            {
                Log.WriteLogFile("Exception @ InstallDriver [" + excep.ToString() + "]");
            }
            
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate()
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Runs Devcon five times, strictly in sequence: three driver installs, then removal of two
        /// root device instances. It then records the driver as installed and signals completion.
        /// When a_IsMakeScreenBlank is true, it also requests the blank screen.
        /// </summary>
        public void ExecuteBlankHostScreenDriverInstall(string a_DriverPath, bool a_IsMakeScreenBlank)
        {
            string path = "";
                      
            try
            {
                int Size = IntPtr.Size;
            }
            catch (Exception excep)
            {
                Log.WriteLogFile("Exception @ ExecuteBlankHostScreenDriverInstall [" + excep.ToString() +"]");
            }

            if (path != null)
            {
                string devconArguments = string.Empty;
                devconArguments = "install CalvaBexUDEHost.inf USB\\VID_1209&PID_0887";
                //Uses devcon tool to install driver which used to converte extended to primary
                Process proc = new Process();
                System.Diagnostics.ProcessStartInfo pinfo = new System.Diagnostics.ProcessStartInfo();

                pinfo.WindowStyle = ProcessWindowStyle.Hidden;
                pinfo.FileName = App.InstallPath + "\\Devcon.exe";
                pinfo.Arguments = devconArguments;
                // Inf file names in the arguments are relative, so the working directory must be
                // the BhostDriver folder.
                pinfo.WorkingDirectory = App.InstallPath + "\\BhostDriver";
                proc.StartInfo = pinfo;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                string devconoutput = "";
                // Output is read before exit so the child cannot block on a full stdout pipe.
                // ReadToEnd returns only when the child closes its output, so the loop body
                // normally runs once.
                while (!proc.HasExited)
                {
                    devconoutput += proc.StandardOutput.ReadToEnd();
                    Log.WriteLogFile("CalvaBexUDEHost result: [" + devconoutput + "]");
                }
                Log.WriteLogFile("CalvaBexUDEHost installation done");

                devconArguments = string.Empty;
                devconArguments = "install CalvaBexUDE.inf Root\\CalvaBex\\UDE";
                //Uses devcon tool to install  driver which used to converte extended to primary
                Process proc1 = new Process();
                System.Diagnostics.ProcessStartInfo pinfo1 = new System.Diagnostics.ProcessStartInfo();

                pinfo1.WindowStyle = ProcessWindowStyle.Hidden;
                pinfo1.FileName = App.InstallPath + "\\Devcon.exe";
                pinfo1.Arguments = devconArguments;
                pinfo1.WorkingDirectory = App.InstallPath + "\\BhostDriver";
                proc1.StartInfo = pinfo1;
                proc1.StartInfo.RedirectStandardOutput = true;
                proc1.StartInfo.UseShellExecute = false;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.Start();
                string devconoutput1 = "";
                while (!proc1.HasExited)
                {
                    devconoutput1 += proc1.StandardOutput.ReadToEnd();
                    Log.WriteLogFile("CalvaBexUDE result: [" + devconoutput1 + "]");
                }
                Log.WriteLogFile("CalvaBexUDE installation done");

                devconArguments = string.Empty;
                // This installs a second inf against the same USB hardware ID used by the first
                // step.
                devconArguments = "install calvabexddriver.inf USB\\VID_1209&PID_0887";
                //Uses devcon tool to install driver which used to converte extended to primary
                Process proc2 = new Process();
                System.Diagnostics.ProcessStartInfo pinfo2 = new System.Diagnostics.ProcessStartInfo();

                pinfo2.WindowStyle = ProcessWindowStyle.Hidden;
                pinfo2.FileName = App.InstallPath + "\\Devcon.exe";
                pinfo2.Arguments = devconArguments;
                pinfo2.WorkingDirectory = App.InstallPath + "\\BhostDriver";
                proc2.StartInfo = pinfo2;
                proc2.StartInfo.RedirectStandardOutput = true;
                proc2.StartInfo.UseShellExecute = false;
                proc2.StartInfo.CreateNoWindow = true;
                proc2.Start();
                string devconoutput2 = "";
                while (!proc2.HasExited)
                {
                    devconoutput2 += proc2.StandardOutput.ReadToEnd();
                    Log.WriteLogFile("calvabexddriverprocess result: [" + devconoutput2 + "]");
                }
                Log.WriteLogFile("calvabexddriverprocess installation done");

                //Remove extra allocated drivers
                devconArguments = string.Empty;
                // The "@" prefix makes Devcon match a device instance ID rather than a hardware
                // ID, so only instance 0000 is removed.
                devconArguments = "remove @ROOT\\DISPLAY\\0000";
                Process proc3 = new Process();
                System.Diagnostics.ProcessStartInfo pinfo3 = new System.Diagnostics.ProcessStartInfo();

                pinfo3.WindowStyle = ProcessWindowStyle.Hidden;
                pinfo3.FileName = App.InstallPath + "\\Devcon.exe";
                pinfo3.Arguments = devconArguments;
                pinfo3.WorkingDirectory = App.InstallPath + "\\BhostDriver";
                proc3.StartInfo = pinfo3;
                proc3.StartInfo.RedirectStandardOutput = true;
                proc3.StartInfo.UseShellExecute = false;
                proc3.StartInfo.CreateNoWindow = true;
                proc3.Start();
                string devconoutput3 = "";
                while (!proc3.HasExited)
                {
                    devconoutput3 += proc3.StandardOutput.ReadToEnd();
                    Log.WriteLogFile("ROOTprocess result: [" + devconoutput3 + "]");
                }
                Log.WriteLogFile("ROOTprocess installation done");

                //Remove extra allocated drivers
                devconArguments = string.Empty;
                devconArguments = "remove @ROOT\\SAMPLE\\0000";
                Process proc4 = new Process();
                System.Diagnostics.ProcessStartInfo pinfo4 = new System.Diagnostics.ProcessStartInfo();

                pinfo4.WindowStyle = ProcessWindowStyle.Hidden;
                pinfo4.FileName = App.InstallPath + "\\Devcon.exe";
                pinfo4.Arguments = devconArguments;
                pinfo4.WorkingDirectory = App.InstallPath + "\\BhostDriver";
                proc4.StartInfo = pinfo4;
                proc4.StartInfo.RedirectStandardOutput = true;
                proc4.StartInfo.UseShellExecute = false;
                proc4.StartInfo.CreateNoWindow = true;
                proc4.Start();
                string devconoutput4 = "";
                while (!proc4.HasExited)
                {
                    devconoutput4 += proc4.StandardOutput.ReadToEnd();
                    Log.WriteLogFile("ROOTSampleprocess result: [" + devconoutput4 + "]");
                }
                Log.WriteLogFile("ROOTSampleprocess installation done");

                // Writes the installed flag on every path, including silent install. InstallDriver
                // writes it again afterwards.
                IniFile iniBHS = new IniFile("RPCSettings.ini");
                iniBHS.Write("InstallDisplayDriver", "1", "General Settings");
                
                // A named manual-reset event in the Global namespace stays signalled for processes
                // in other sessions until someone resets it. Uninstall sets the same event.
                EventWaitHandle objBHSInstallEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostDriverOperationDone");
                objBHSInstallEvent.Set();

                if (a_IsMakeScreenBlank == true)
                {
                    try
                    {
                        // The completion event is already set at this point. The blank request
                        // follows five seconds later.
                        Thread.Sleep(5 * 1000);
                        
                        // Failures here are only logged, so the install still counts as done.
                        EventWaitHandle objBhstEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostEvent");
                        objBhstEvent.Set();

                        EventWaitHandle objBhsEnable = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostScreenEnable");
                        objBhsEnable.Set();
                    }
                    catch (Exception excep)
                    {
                        Log.WriteLogFile("Exception @ set event [" + excep.ToString() + "]");
                    }
                }

            }
            else
            {
                Log.WriteLogFile("Application not installed, so skip driver installation ");
            }
        }
        /// <summary>
        /// Reads the install folder from the registry and removes the USB device before the
        /// root-enumerated one. It returns the exit code of the second removal only, or -1.
        /// </summary>
        public int ExecuteBlankHostScreenDriverUnInstall(string a_DriverPath)
        {
            string InstallPath = "";
            string DevconFolder = App.InstallPath + @"\";
            try
            {
                bool isWOW6432 = false;
                // An 8-byte IntPtr means a 64-bit process, so the key is read from the WOW6432Node
                // path where 32-bit installers write.
                if (IntPtr.Size == 4)
                    isWOW6432 = false;
                else
                {
                    isWOW6432 = true;
                }

                if (isWOW6432)
                {
                    string registerKey = @"SOFTWARE\WOW6432Node\CalvaBex";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registerKey))
                    {
                        if (key != null)
                        {
                            // A missing value throws here and the empty catch swallows it.
                            // DevconFolder then stays this program's folder, where install
                            // runs Devcon.exe from.
                            InstallPath = key.GetValue("InstallPath").ToString();
                            if (InstallPath != null)
                            {
                                DevconFolder = InstallPath + @"\";
                            }
                        }
                    }
                }
                else
                {
                    string registerKey = @"SOFTWARE\CalvaBex";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registerKey))
                    {
                        if (key != null)
                        {
                            InstallPath = key.GetValue("InstallPath").ToString();
                            if (InstallPath != null)
                            {
                                DevconFolder = InstallPath + @"\";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            if (DevconFolder != null)
            {
                ProcessStartInfo pinfo = new ProcessStartInfo(DevconFolder + @"Devcon.exe", "remove USB\\VID_1209&PID_0887"){ UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true};
                Process uninstallProc = new Process() { StartInfo = pinfo};
                uninstallProc.Start();
                uninstallProc.WaitForExit();

                pinfo = new ProcessStartInfo(DevconFolder + @"Devcon.exe", "remove  Root\\CalvaBex\\UDE") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                Process uninstallProc1 = new Process() { StartInfo = pinfo };
                uninstallProc1.Start();
                uninstallProc1.WaitForExit();

                // Clears the flag before signalling, so a waiter that reads the setting after the
                // event sees "0".
                ini.Write("InstallDisplayDriver", "0", "General Settings");

                EventWaitHandle objBHSUnInstallEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostDriverOperationDone");
                objBHSUnInstallEvent.Set();

                return uninstallProc1.ExitCode;
            }
            return -1;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
        private void Exit_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void Exit_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void Exit_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Exit_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }

    /// <summary>
    /// Appends timestamped lines to RPCBHS.log. The name is concatenated directly to App.dataPath,
    /// so that path needs a trailing separator. Every exception is swallowed, so logging never
    /// throws to the caller.
    /// </summary>
    public class Log
    {
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                StreamWriter wr = null;

                try
                {
                    if (!File.Exists(App.dataPath + "RPCBHS.log"))
                    {
                        wr = new StreamWriter(App.dataPath + "RPCBHS.log");
                    }
                    else
                    {
                        //If file exceeds 1 MB clear off
                        try
                        {
                            using (FileStream fs = new FileStream(App.dataPath + "RPCBHS.log", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fs != null)
                                {
                                    // Past 1 MiB (1048576 bytes) only the last 512 KiB are kept.
                                    // For example, a 1,500,000-byte file is cut to its final
                                    // 524288 bytes, which may start mid-line.
                                    if (fs.Length > 1048576)
                                    {

                                        int numBytesTobeCopied = 524288; //Keep the last 512 KB only
                                        using (MemoryStream ms = new MemoryStream(numBytesTobeCopied))
                                        {
                                            // A negative offset from the end positions the read at
                                            // the start of the tail to keep.
                                            fs.Seek(-numBytesTobeCopied, SeekOrigin.End);
                                            byte[] bytes = new byte[numBytesTobeCopied];
                                            fs.Read(bytes, 0, numBytesTobeCopied);
                                            ms.Write(bytes, 0, numBytesTobeCopied);
                                            ms.Position = 0;

                                            //erase the old text:
                                            fs.SetLength(numBytesTobeCopied);
                                            fs.Position = 0;

                                            //write the last characters:
                                            ms.CopyTo(fs);

                                        }


                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        wr = File.AppendText(App.dataPath + "RPCBHS.log");
                    }
                    wr.WriteLine("Data Time: " + DateTime.Now + " --> " + logToBeWritten);

                }
                catch (Exception ex)
                {
                }

                if (wr != null)
                    wr.Close();
            }
            catch (Exception ex)
            {

            }
        }
    }

}
