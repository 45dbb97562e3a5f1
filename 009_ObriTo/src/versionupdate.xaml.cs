/*
 * Shows a small update prompt window that can launch RPCDownloader.exe or store a postpone choice
 * through an IniFile over RPCSettings.ini. On load it places itself in the bottom-right corner of
 * the screen work area, and dragging anywhere on it moves it. Picking an entry in the days combo
 * box writes the current time joined by an underscore to a day count (1, 2, 5, 10 or 15). The two
 * constructors differ only in whether the combo box's first selection is written and in how the
 * first non-zero choice closes the window.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for versionupdate.xaml
    /// </summary>
    public partial class VersionUpdate : Window
    {
        /// <summary>
        /// Every selection write goes through this one instance, made when the window is created.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// While true, a non-zero selection keeps the window open; the selection handler clears it
        /// after the first selection it handles, so every later non-zero pick closes the window.
        /// </summary>
        bool bcallingFromSuite = false;
        /// <summary>
        /// Set only around a selection made in code, so the handler skips writing for that change.
        /// </summary>
        bool IgnoreSelection;

        public VersionUpdate()
        {
            InitializeComponent();
            // The flag is not raised here, so if this assignment changes the selection, the
            // handler runs and writes the one-day value straight away.
            DaysCombo.SelectedIndex = 0;
        }

        public VersionUpdate(bool bcallingFromSuite1)
        {
            InitializeComponent();
            bcallingFromSuite = bcallingFromSuite1;
            // Raised so that setting the first entry from code does not write to the ini file.
            IgnoreSelection = true;
            DaysCombo.SelectedIndex = 0;
            IgnoreSelection = false;
        }

        private void CloseMenuStripItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_Click [" + ex.ToString() + "]");
            }
        }

        private void CloseMenuStripItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The override cursor applies to the whole application; it is skipped while the
                // window's own cursor is the wait cursor.
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.Hand;
                this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_MouseEnter [" + ex.ToString() + "]");
            }
        }

        private void CloseMenuStripItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                    Mouse.OverrideCursor = Cursors.Arrow;
                this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_MouseLeave [" + ex.ToString() + "]");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Work area excludes the taskbar; for example a 1920x1040 area and a 400x200
                // window give Left 1520 and Top 840.
                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                this.Left = workingArea.Right - this.Width;
                this.Top = workingArea.Bottom - this.Height;
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while launching versionUpdate window [" + ex.ToString() + "]");
            }
        }

        private void DaysCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any index outside 0 to 4 (including -1 when nothing is selected) matches no
                // branch below and writes nothing.
                if (!IgnoreSelection)
                {
                    if (DaysCombo.SelectedIndex == 0)
                    {
                        // The text depends on the current culture's date format; for example,
                        // index 3 writes the current time followed by "_10".
                        string date = DateTime.Now.ToString() + "_" + 1;
                        WriteValueIntoIni(date);
                    }
                    else if (DaysCombo.SelectedIndex == 1)
                    {
                        string date = DateTime.Now.ToString() + "_" + 2;
                        WriteValueIntoIni(date);
                    }
                    else if (DaysCombo.SelectedIndex == 2)
                    {
                        string date = DateTime.Now.ToString() + "_" + 5;
                        WriteValueIntoIni(date);
                    }
                    else if (DaysCombo.SelectedIndex == 3)
                    {
                        string date = DateTime.Now.ToString() + "_" + 10;
                        WriteValueIntoIni(date);
                    }
                    else if (DaysCombo.SelectedIndex == 4)
                    {
                        string date = DateTime.Now.ToString() + "_" + 15;
                        WriteValueIntoIni(date);
                    }

                    // Index 0 never closes the window. A non-zero index closes it only when the
                    // flag is false, and the flag is cleared on every path.
                    if (DaysCombo.SelectedIndex != 0)
                    {
                        if (!bcallingFromSuite)
                        {
                            this.Close();
                            // This still runs, because Close returns to this handler.
                            bcallingFromSuite = false;
                        }
                        else
                            bcallingFromSuite = false;
                    }
                    else
                        bcallingFromSuite = false;
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ DaysCombo_SelectionChanged [" + ex.ToString() + "]");
            }
            // Runs even after a logged exception, so a failed handler still leaves the flag
            // cleared.
            IgnoreSelection = false;
        }

        public void WriteValueIntoIni(String date)
        {
            // Each call writes to the same two names, so only the latest choice is kept.
            ini.Write("UpdateDate", date, "DesktopIconClick");
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Started by file name only; if this throws, the exception is logged and Close is
                // skipped, so the window stays open.
                System.Diagnostics.Process.Start("RPCDownloader.exe");
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateBtn_Click [" + ex.ToString() + "]");
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CancelBtn_Click [" + ex.ToString() + "]");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void UpgradeTextBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same behaviour as the update button: the window closes only if the start
                // succeeds.
                System.Diagnostics.Process.Start("RPCDownloader.exe");
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpgradeTextBtn_Click [" + ex.ToString() + "]");
            }
        }

        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Label_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not held down; that case is caught and
                // logged here.
                DragMove();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ vesrion update - Window_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        private void UpdateBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void UpdateBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void CancelBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void CancelBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tries the bare file name first and falls back to the application's own folder
                // only if that throws.
                System.Diagnostics.Process.Start("RPCDownloader.exe");                
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception launching downloader: " + ex.ToString());
                // Location of the running assembly, used only to build the fallback path.
                string fullPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                try
                {
                    // Keeps everything up to and including the last backslash; for example
                    // "C:\App\ObriTo.exe" gives "C:\App\RPCDownloader.exe".
                    System.Diagnostics.Process.Start(fullPath.Substring(0, fullPath.LastIndexOf('\\') + 1) + "RPCDownloader.exe");
                }
                catch (Exception ex2)
                {
                    RPCSuiteLog.WriteLogFile("Exception launching downloader(2) at " + fullPath + ": " + ex2.ToString());
                }
            }
            // Outside the try blocks, so this label closes the window whether or not either start
            // attempt worked, unlike the two update buttons.
            this.Close();
        }
    }
}
