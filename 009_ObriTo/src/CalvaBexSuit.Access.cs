using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ObriTo.Common;
using ObriTo.RPC_Components;

namespace ObriTo
{
    /// <summary>
    /// The main window's other jobs: unattended and instant access, preferences, feedback, the
    /// update check, the display driver and the windows the pipe messages open.
    /// </summary>
    public partial class CalvaBexSuit
    {
        /// <summary>The page that names the latest version ("versionNumber=..." in its text).</summary>
        private const string VERSION_URL = "https://www.vendor.example/downloads/version.txt";
        private const string INSTANT_SECTION = "RegSettings Instant";

        #region Panels

        /// <summary>Shows one of the window's content panels and hides the others.</summary>
        private void ShowPanel(Grid panel)
        {
            foreach (Grid grid in new Grid[] { LoginGrid, LoggedInGrid, PasswordChangedGrid, ProvideInstantAccessGrid,
                AccessRemoteComputerGrid, ConfigureRemoteAccess, PreferenceGrid, FeedbackGrid, SignUpNowGrid, ConfigureNowGrid })
            {
                grid.Visibility = grid == panel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Unattended access

        private void ConfigureUnAttendedAccess_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel(ConfigureRemoteAccess);
            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Collapsed;
            KeyDescription.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(hostHostDesc.Text.Trim()))
                hostHostDesc.Text = Environment.MachineName;
            hostHostKey.Password = "";
            hostHostKeyConfirm.Password = "";
            hostHostDesc.Focus();
        }

        private void hostHostDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            CRAErrorText.Text = "";
            hostHostDesc.SelectAll();
        }

        private void hostHostDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            hostHostDesc.Text = hostHostDesc.Text.Trim();
        }

        private void hostHostKey_GotFocus(object sender, RoutedEventArgs e)
        {
            CRAErrorText.Text = "";
            KeyDescription.Visibility = Visibility.Visible;
        }

        private void hostHostKey_LostFocus(object sender, RoutedEventArgs e)
        {
            if (hostHostKey.Password != "" && (hostHostKey.Password.Length < 2 || hostHostKey.Password.Length > 15))
                CRAErrorText.Text = AccessRules.HostKeyError(hostHostKey.Password, hostHostKey.Password);
        }

        private void hostHostKeyConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            if (hostHostKey.Password.Length >= 2 && hostHostKey.Password.Length <= 15)
                CRAErrorText.Text = "";
        }

        private void hostHostKeyConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostKeyConfirm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                enableRemoteAccess_Click(sender, e);
        }

        /// <summary>
        /// Checks the name and key typed for this computer and takes the signed-in account's
        /// credentials for the registration; a fault goes to CRAErrorText.
        /// </summary>
        private bool ValidateUserCredentials()
        {
            string error = AccessRules.HostDescError(hostHostDesc.Text.Trim());
            if (error == "")
                error = AccessRules.HostKeyError(hostHostKey.Password, hostHostKeyConfirm.Password);
            if (error == "" && string.IsNullOrEmpty(ini.Read("Username", "DesktopIconClick").Trim()))
                error = "Sign in to set up this computer.";
            CRAErrorText.Text = error;
            if (error != "")
                return false;

            hostHostDesc.Text = hostHostDesc.Text.Trim();
            hostUserName = ini.Read("Username", "DesktopIconClick").Trim();
            hostPassword = App.m_LoginPassword;
            return true;
        }

        /// <summary>
        /// The automatic path's check: an empty name becomes this computer's registered or own
        /// name (reported through hostnamechanged and changedhostname); false when the name is
        /// not valid, which makes the caller ask for another.
        /// </summary>
        private bool AutoValidateUserCredentials(ref bool hostnamechanged, ref string changedhostname)
        {
            string hostDesc = hostHostDesc.Text.Trim();
            if (hostDesc == "")
            {
                hostDesc = ini.Read("ScriptHostDesc", "RegSettings").Trim();
                if (hostDesc == "")
                    hostDesc = Environment.MachineName;
                hostHostDesc.Text = hostDesc;
                hostnamechanged = true;
                changedhostname = hostDesc;
            }
            CRAErrorText.Text = AccessRules.HostDescError(hostDesc);
            return CRAErrorText.Text == "";
        }

        /// <summary>
        /// One attempt of the automatic path through TryEnablingHost; hostnamechanged tells the
        /// caller that the attempt failed on the name (in use or invalid), which a new name can mend.
        /// </summary>
        private bool TryAutoEnablingHost(ref bool hostnamechanged)
        {
            CRAErrorText.Text = "";
            // The key box is empty on this path: the personal key already stored is handed on, so
            // that the registration keeps it (the set-up page clears the box when it opens).
            string storedKey = string.Empty;
            DecryptPasswords(ini.Read("Access Password", "RegSettings"), ref storedKey);
            hostHostKey.Password = storedKey;
            TryEnablingHost();
            string error = CRAErrorText.Text;
            hostnamechanged = error.StartsWith("Computer name already exists") || error.StartsWith("Invalid Computer Name");
            return error == "" && Program.g_uAccessStatus == Program.UACCESS_SUCCESS;
        }

        /// <summary>
        /// After sign-in on a computer already set up (free plan, own account), registers it again
        /// so that the host gets the new token; a name clash asks for a new name.
        /// </summary>
        private void AutoLoginEnableAuthentication()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("AutoLoginEnableAuthentication : enabling this computer again");
                this.Dispatcher.Invoke(new Action(AutoEnableRemoteAccess));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AutoLoginEnableAuthentication [" + ex.ToString() + "]");
            }
        }

        /// <summary>A computer set up for unattended access is recorded as service type 2, or 3 beside instant access.</summary>
        private void UpdateHostStatus()
        {
            if (Program.g_uAccessStatus != Program.UACCESS_SUCCESS)
                return;
            string serviceType = ini.Read("ServiceType", "General Settings").Trim();
            ini.Write("ServiceType", (serviceType == "1" || serviceType == "3") ? "3" : "2", "General Settings");
        }

        /// <summary>
        /// While this computer is set up, checks the account's token every five minutes; a token
        /// the service no longer takes (the password was changed) is handled as a password change.
        /// </summary>
        private void MonitorAccountCredentialChanges()
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(5));
                    if (ini.Read("Login", "DesktopIconClick") != "true" || App.HasPasswordChanged)
                        continue;
                    string accessToken = string.Empty;
                    try
                    {
                        if (!new ServerCommunicator(this).CheckIfATValid(ref accessToken) && !string.IsNullOrEmpty(accessToken))
                        {
                            RPCSuiteLog.WriteLogFile("MonitorAccountCredentialChanges : token refused");
                            HandlePasswordChangeMsg();
                        }
                    }
                    catch (WebException ex)
                    {
                        // The service wasn't reached: the token wasn't refused, the next check tells.
                        RPCSuiteLog.WriteLogFile("MonitorAccountCredentialChanges : " + ex.Message);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ MonitorAccountCredentialChanges [" + ex.ToString() + "]");
            }
        }

        /// <summary>The uninstaller sets Global\CalvaBexUninstallEvent: the program ends.</summary>
        private void WaitForUnInstallEvent()
        {
            try
            {
                using (EventWaitHandle uninstall = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\CalvaBexUninstallEvent"))
                {
                    uninstall.WaitOne();
                }
                RPCSuiteLog.WriteLogFile("WaitForUnInstallEvent : uninstall, closing");
                this.Dispatcher.Invoke(new Action(() => CloseFromTray(this, EventArgs.Empty)));
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WaitForUnInstallEvent [" + ex.ToString() + "]");
            }
        }

        /// <summary>The user name and password of [Proxy Settings], as the proxy settings window saves them.</summary>
        private void GetProxyCredentials(ref string proxyUserName, ref string proxyPassword)
        {
            proxyUserName = ini.Read("username", "Proxy Settings");
            proxyPassword = ini.Read("password", "Proxy Settings");
        }

        #endregion

        #region Instant access: this computer

        /// <summary>
        /// Gets a session ID and key for this computer: BranoVo started with two arguments
        /// registers it for one session (or takes up its registration again) and sets
        /// Global\RPCOTASuccess when done, Global\RPCOTAFailure before that when it failed.
        /// </summary>
        private void instantAccessButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            sessionIDBox.Text = "";
            sessionHostKeyBox.Text = "";
            RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
            new Thread(SetupInstantAccess) { IsBackground = true }.Start();
        }

        private void SetupInstantAccess()
        {
            bool registered = false;
            try
            {
                using (EventWaitHandle completed = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTASuccess"))
                using (EventWaitHandle failed = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure"))
                {
                    completed.Reset();
                    failed.Reset();
                    Process.Start(new ProcessStartInfo(App.InstallPath + "BranoVo.exe", "OTA 1"));
                    registered = WaitHandle.WaitAny(new WaitHandle[] { completed, failed }, 60000) == 0 && !failed.WaitOne(0);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SetupInstantAccess [" + ex.ToString() + "]");
            }
            this.Dispatcher.BeginInvoke(new Action(() => ShowInstantAccessDetails(registered)));
        }

        /// <summary>Shows the session ID and key of [RegSettings Instant] and starts the service for them.</summary>
        private void ShowInstantAccessDetails(bool registered)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
            string sessionID = ini.Read("Host Description", INSTANT_SECTION).Trim();
            string key = string.Empty;
            try
            {
                DecryptPasswords(ini.Read("Access Password", INSTANT_SECTION), ref key);
            }
            catch (FormatException)
            {
            }
            if (!registered || sessionID == "" || key == "")
            {
                EndSessionBtn.Visibility = Visibility.Collapsed;
                RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                DisableEnableControl(false);
                this.RPCMessageBox.ShowHandlerDialog("Unable to get a session ID for this computer. Try again.", 1, "");
                DisableEnableControl(true);
                return;
            }
            string serviceType = ini.Read("ServiceType", "General Settings").Trim();
            ini.Write("ServiceType", (serviceType == "2" || serviceType == "3") ? "3" : "1", "General Settings");
            StartCalvaBexService();
            sessionIDBox.Text = sessionID;
            sessionHostKeyBox.Text = key;
            RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
            EndSessionBtn.Visibility = Visibility.Visible;
        }

        /// <summary>Ends instant access: the service stops serving the session, and the next one gets a new key.</summary>
        private void EndSessionBtn_Click(object sender, RoutedEventArgs e)
        {
            string serviceType = ini.Read("ServiceType", "General Settings").Trim();
            if (serviceType == "3")
            {
                ini.Write("ServiceType", "2", "General Settings");
            }
            else if (serviceType == "1")
            {
                ini.Write("ServiceType", "0", "General Settings");
                ini.Write("ServiceStarted", "0", "General Settings");
            }
            ini.Write("Access Password", "", INSTANT_SECTION);
            SetEventForDisable();
            sessionIDBox.Text = "";
            sessionHostKeyBox.Text = "";
            EndSessionBtn.Visibility = Visibility.Collapsed;
            RefreshInstantAccessBtn.Visibility = Visibility.Visible;
            RefreshInstantAccessBtn.Focus();
        }

        private void RefreshInstantAccessBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A button that disappears under the mouse gets no MouseLeave.
            if (!RefreshInstantAccessBtn.IsVisible)
                SetHandCursor(false);
        }

        private void RefreshInstantAccessBtn_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void RefreshInstantAccessBtn_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        #endregion

        #region Instant access: another computer

        /// <summary>
        /// Connects to the computer that gave its session ID and key. The viewer's status comes
        /// back over the pipe for that ID and goes to UpdateConnectingMsg.
        /// </summary>
        private void instantConnect_Click(object sender, RoutedEventArgs e)
        {
            string sessionID = SessionIdBox.Text.Trim();
            string key = HostKeyForInstant.Password;
            SessionIDIntellisense.Visibility = Visibility.Collapsed;
            ErrorText.Visibility = Visibility.Collapsed;
            if (sessionID == "")
            {
                ErrorText.Text = "Enter the session ID";
                ErrorText.Visibility = Visibility.Visible;
                SessionIdBox.Focus();
                return;
            }
            if (key.Length < 2 || key.Length > 15)
            {
                ErrorText.Text = "Incorrect key";
                ErrorText.Visibility = Visibility.Visible;
                HostKeyForInstant.Focus();
                return;
            }

            storedSessionIDText = sessionID;
            if (!StoredSessionIDCompleteList.Contains(sessionID))
                StoredSessionIDCompleteList.Add(sessionID);
            SessionBtn.Visibility = Visibility.Collapsed;
            StartConnectStack.Visibility = Visibility.Visible;
            ConnectingMsg.Content = "Connecting...";
            if (m_rpcViewer == null)
                m_rpcViewer = new RPCViewer(this);
            m_rpcViewer.ConnectToHost(sessionID, key, string.Empty, false);
        }

        /// <summary>Gives up the connection under way: its viewer ends and the connect button is back.</summary>
        private void CancelInstantSessionBtn_Click_1(object sender, RoutedEventArgs e)
        {
            int processId;
            if (ViewerProcessIdForHostsDictionary.TryGetValue(storedSessionIDText, out processId))
            {
                try
                {
                    Process.GetProcessById(processId).Kill();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Cancel instant session : " + ex.Message);
                }
                ViewerProcessIdForHostsDictionary.Remove(storedSessionIDText);
            }
            storedSessionIDText = string.Empty;
            SessionBtn.Visibility = Visibility.Visible;
            StartConnectStack.Visibility = Visibility.Collapsed;
        }

        /// <summary>Offers the session IDs used before that start with the typed text.</summary>
        private void SessionIdBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string typed = SessionIdBox.Text.Trim();
            ErrorText.Visibility = Visibility.Collapsed;
            List<string> matches = typed == "" ? new List<string>()
                : StoredSessionIDCompleteList.Where(id => id.StartsWith(typed) && id != typed).ToList();
            SessionIDIntellisense.ItemsSource = matches;
            SessionIDIntellisense.Visibility = matches.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SessionIdBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
        }

        private void SessionIdBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                instantConnect_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Down && SessionIDIntellisense.Visibility == Visibility.Visible)
            {
                SessionIDIntellisense.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                SessionIDIntellisense.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>A click into the empty box lists every session ID used before.</summary>
        private void SessionIdBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SessionIdBox.Text.Trim() == "" && StoredSessionIDCompleteList.Count > 0)
            {
                SessionIDIntellisense.ItemsSource = StoredSessionIDCompleteList.ToList();
                SessionIDIntellisense.Visibility = Visibility.Visible;
            }
        }

        private void SessionIDIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SessionIDIntellisense.SelectedItem != null)
                TakeSessionID(SessionIDIntellisense.SelectedItem.ToString());
        }

        /// <summary>A click on the item already selected raises no SelectionChanged, so it is taken here.</summary>
        private void SessionIDIntellisense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(SessionIDIntellisense, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null && item.IsSelected)
                TakeSessionID(item.Content.ToString());
        }

        private void TakeSessionID(string sessionID)
        {
            SessionIdBox.Text = sessionID;
            SessionIdBox.CaretIndex = sessionID.Length;
            SessionIDIntellisense.Visibility = Visibility.Collapsed;
            HostKeyForInstant.Focus();
        }

        private void SessionIDIntellisense_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void SessionIDIntellisense_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        private void HostKeyForInstant_GotFocus(object sender, RoutedEventArgs e)
        {
            SessionIDIntellisense.Visibility = Visibility.Collapsed;
            ErrorText.Visibility = Visibility.Collapsed;
        }

        private void SessionBtn_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                instantConnect_Click(sender, e);
        }

        private void RadioRemoteControl_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void RadioRemoteControl_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        #endregion

        #region Preferences

        private void settingsToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowPanel(PreferenceGrid);
            Preferences_Loaded();
        }

        /// <summary>Updates come through the service: the option is open only while it runs.</summary>
        private void DoWork()
        {
            string status = CheckRPCServiceStatus();
            this.Dispatcher.BeginInvoke(new Action(() => enableAutoUpdate.IsEnabled = status == "Running"));
        }

        private void ConnectViaRDP_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateRDPFlag();
            }
            PreferenceLoading = false;
        }

        private void ConnectViaRDP_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateRDPFlag();
            }
            PreferenceLoading = false;
        }

        private void QualityComboBox_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void QualityComboBox_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void removeWPCheck_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void removeWPCheck_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }
        private void ConfigureForWOL_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }
        private void ConfigureForWOL_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        /// <summary>
        /// Installs the display driver through ViewerHostKeyPopup ("10"), or removes it
        /// ("UNINSTALL") when [General Settings] InstallDisplayDriver says it is in; the button
        /// follows the value it leaves there.
        /// </summary>
        private void InstallDisplayDriver_click(object sender, RoutedEventArgs e)
        {
            string argument = ini.Read("InstallDisplayDriver", "General Settings") == "1" ? "UNINSTALL" : "10";
            try
            {
                Process driverSetup = Process.Start(new ProcessStartInfo(App.InstallPath + "ViewerHostKeyPopup.exe", argument));
                InstallDisplayDriver.IsEnabled = false;
                new Thread(() =>
                {
                    driverSetup.WaitForExit();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        InstallDisplayDriver.IsEnabled = true;
                        InstallDisplayDriver.Content = ini.Read("InstallDisplayDriver", "General Settings") == "1" ? "Uninstall..." : "Install...";
                    }));
                }) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InstallDisplayDriver_click [" + ex.ToString() + "]");
                DisableEnableControl(false);
                this.RPCMessageBox.ShowHandlerDialog("Unable to start the display driver setup.", 1, "");
                DisableEnableControl(true);
            }
        }

        #endregion

        #region Feedback

        private void ShowFeedbackWindow()
        {
            ShowPanel(FeedbackGrid);
            ErrorLabel.Text = "";
            fbUsername.Focus();
        }

        private void fbClose_Click_1(object sender, RoutedEventArgs e)
        {
            GeneralRefreshForXaml();
        }

        #endregion

        #region Updates

        /// <summary>
        /// Offers the update window when the published version is newer than the installed one,
        /// unless the reminder the user chose there has not come due.
        /// </summary>
        private void CheckForUpdateVersion()
        {
            try
            {
                // The user's own check from the tray isn't held back by the reminder.
                bool fromTray = App.bFromtray;
                App.bFromtray = false;
                if (!fromTray && !AccessRules.UpdateReminderDue())
                {
                    RPCSuiteLog.WriteLogFile("Version check : reminder not due");
                    return;
                }
                string latest = CommonUtilityFunctions.GetRPCVersion(VERSION_URL);
                string installed = ini.Read("ProductVersion", "General Settings").Trim();
                if (installed == "")
                    installed = App.Version;
                RPCSuiteLog.WriteLogFile("Version check : latest " + latest + ", installed " + installed);
                if (!AccessRules.IsNewerVersion(latest, installed))
                    return;
                this.Dispatcher.Invoke(new Action(() => new VersionUpdate(true).Show()));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForUpdateVersion [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region Session windows

        // The pipe messages 2000 and 2001 raise these: they open the partner upgrade windows.
        private EventHandler PartnerUpgradeForHost { get { return launchForUpdate; } }
        private EventHandler PartnerUpgradeMessage { get { return launchForUpdateStatus; } }

        /// <summary>The notice of timerHostClose (1019) or timerViewerClose has been shown long enough.</summary>
        private void Timer_TickViewerClose(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).IsEnabled = false;
            ViewerUnableToConnect.Visibility = Visibility.Collapsed;
        }

        private void ScreenshotNotificationClose(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).IsEnabled = false;
            if (NotificationforScreenshot != null)
            {
                NotificationforScreenshot.Close();
                NotificationforScreenshot = null;
            }
        }

        /// <summary>The toolbar's System Info: the health data window of a host that has sent its system data.</summary>
        internal void ShowHealthData(string hostDesc)
        {
            string staticData;
            if (!HealthDataStaticDic.TryGetValue(hostDesc, out staticData))
                return;
            if (HDObject != null)
                HDObject.Close();
            HDObject = new HealthDataWindow(hostDesc, ref JsonQue, staticData, OStype);
            HDObject.Show();
            HDObject.Activate();
        }

        /// <summary>A session's toolbar has closed: the host's next session (2005) gets a new one.</summary>
        internal void ToolbarClosed(RPCToolbar toolbar, string hostDesc)
        {
            ToolBarDic.Remove(hostDesc);
            if (rpcToolbar == toolbar)
                rpcToolbar = null;
        }

        #endregion
    }
}
