using System;
using System.Diagnostics;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The bar of a viewer session (pipe message 2005): the host's name and OS, the System Info
    /// button once the host has sent its health data (2006), and Disconnect, which ends the
    /// session's viewer process. It closes itself when that process ends.
    /// </summary>
    public partial class RPCToolbar : Window
    {
        private readonly string m_hostDesc;
        private readonly CalvaBexSuit m_suite;
        private Process m_viewerProcess;

        public RPCToolbar(string hostDesc, string msg, string pid, CalvaBexSuit suite, bool hdLaunch, bool sysInfoAlive, string hostOSVer, int winOrMac)
        {
            InitializeComponent();
            m_hostDesc = hostDesc;
            m_suite = suite;
            HostText.Text = hostDesc;
            HostText.ToolTip = msg;
            // winOrMac is the host's MachineOS: 1 Windows, 2 Mac (0 when unknown).
            OSText.Text = (winOrMac == 2 ? "Mac" : "Windows") + (string.IsNullOrEmpty(hostOSVer) ? "" : " " + hostOSVer);
            if (hdLaunch)
                ShowSystemInfo();

            int processId;
            if (int.TryParse(pid, out processId))
            {
                try
                {
                    m_viewerProcess = Process.GetProcessById(processId);
                    m_viewerProcess.EnableRaisingEvents = true;
                    m_viewerProcess.Exited += (s, e) => Dispatcher.BeginInvoke(new Action(Close));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("RPC Toolbar - viewer process " + pid + " not found: " + ex.Message);
                }
            }
        }

        /// <summary>The host has sent its system data: the System Info button appears.</summary>
        public void ShowSystemInfo()
        {
            SystemInfoButton.Visibility = Visibility.Visible;
        }

        private void SystemInfoButton_Click(object sender, RoutedEventArgs e)
        {
            m_suite.ShowHealthData(m_hostDesc);
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_viewerProcess != null && !m_viewerProcess.HasExited)
                    m_viewerProcess.Kill();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPC Toolbar - ending viewer failed: " + ex.Message);
            }
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Left + (workArea.Width - ActualWidth) / 2;
            Top = workArea.Top;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_suite.ToolbarClosed(this, m_hostDesc);
        }
    }
}
