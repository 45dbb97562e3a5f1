/*
 * Shows a topmost dialog telling the user how many monitors a remote host has, and lets them
 * dismiss it. The caller's dictionary is keyed by the host description. Dismissing with OK or the
 * close menu item removes that host's entry, and OK also writes the MonitorMsg setting when the
 * checkbox was ticked. The constructor starts a watcher thread that waits on an event handle named
 * after the same host description, and closes the window on the UI thread when it is signalled.
 * The window's Closed event aborts that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MultipleMonitorMsg.xaml
    /// </summary>
    public partial class MultipleMonitorMsg
    {
        private string HostDes = string.Empty;
        private string m_nMonitorNo = string.Empty;
        /// <summary>
        /// Mirrors the checkbox through the Checked and Unchecked handlers; it is read only when OK
        /// is clicked.
        /// </summary>
        bool doNotShowAgain;
        public string Message = string.Empty;
        /// <summary>
        /// The constructor stores the caller's dictionary reference, so the removals made here are
        /// visible to the caller.
        /// </summary>
        private Dictionary<string, bool> MultipleMon;
        /// <summary>
        /// Used only by Button_Click, to persist the do-not-show choice.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");
        
        public MultipleMonitorMsg(string HostD, string NoMonitor, ref Dictionary<string, bool> Dic)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            this.MultipleMon = Dic;
            this.HostDes = HostD;
            this.m_nMonitorNo = NoMonitor;
            this.MultiplMonWindowName.Content = HostD;
            // The watcher thread is not a background thread and its loop only leaves on
            // ThreadAbortException or five failed attempts, so closing this window aborts it.
            Thread MultipleMonitorMsgThread = new Thread(this.WaitForCloseEvent);
            MultipleMonitorMsgThread.Start();
            // Close can come from the OK button, the close item, the close icon or the watcher
            // itself, so hooking Closed stops the thread on every route.
            Closed += delegate { MultipleMonitorMsgThread.Abort(); };
            // NoMonitor is inserted as given, with no parsing or validation.
            this.MoniterMsg.Text = "The remote computer has "+NoMonitor+" monitors. To access one or multiple screens, choose the required option from 'View' menu on the application bar.\nAlternately, click 'Switch Monitor' on the application bar.";
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void MulMonMsg_Checked(object sender, RoutedEventArgs e)
        {
            doNotShowAgain = true;
        }

        private void MulMonMsg_Unchecked(object sender, RoutedEventArgs e)
        {
            doNotShowAgain = false;
        }

        private void MulMonMsg_MouseEnter(object sender, MouseEventArgs e)
        {
            // Leaves a wait cursor in place; otherwise the override is set to hand on enter and
            // cleared on leave.
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void MulMonMsg_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Unlike the OK button and the close menu item, this route neither removes the dictionary
        /// entry nor writes the ini setting.
        /// </summary>
        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (doNotShowAgain)
            {
                // The write happens before the dictionary entry is removed and before Close, so
                // the setting is saved even if closing fails.
                this.ini.Write("MonitorMsg", "0", "General Settings");
            }
            // Same removal as in xToolStripMenuItem_Click; when the host has no entry, nothing is
            // removed.
            if (this.MultipleMon.ContainsKey(this.HostDes))
            {
                this.MultipleMon.Remove(this.HostDes);
            }
            Close();
        }

        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
                Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// These four handlers swap the close icon to its hover image on mouse enter or focus, and
        /// back on leave or focus loss.
        /// </summary>
        private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));

        }

        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleMon.ContainsKey(this.HostDes))
            {
                MultipleMon.Remove(this.HostDes);
            }
            Close();
        }

        /// <summary>
        /// Opens or creates a manual-reset named event, initially unsignalled. Each signal closes
        /// the window, and the loop then waits again. Other errors inside the wait loop are logged
        /// and waiting resumes. Failures outside that inner loop are retried after a one-second
        /// pause, up to five attempts.
        /// </summary>
        private void WaitForCloseEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, HostDes);
                    while (true)
                    {
                        try
                        {
                            waitHandle.WaitOne();
                            // The event is manual-reset, so without this Reset, WaitOne would
                            // return at once on every later pass and Close would be invoked in a
                            // tight loop.
                            waitHandle.Reset();
                            // Invoke blocks this thread until the UI thread has run Close.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.Close();
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // The handle is closed before returning so the named event is released
                            // when the thread is aborted.
                            waitHandle.Close();
                            return;
                        }
                        catch (Exception exception)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCloseEvent : " + exception.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception exception2)
                {
                    Thread.Sleep(1000);
                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCloseEvent : " + exception2.Message);
                    // Trace: the first failure makes retryCount 1, and 5 > 1 retries. The fifth
                    // failure makes it 5, and 5 > 5 is false, so the thread returns after five
                    // attempts in all.
                    if (5 > retryCount)
                    {
                        continue;
                    }
                    return;
                }
            }
            return;
        }
    }
}
