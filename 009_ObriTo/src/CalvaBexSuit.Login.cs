using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ObriTo.RPC_Components;

namespace ObriTo
{
    /// <summary>
    /// Sign-in, the host list (filters, search, refresh), connecting to a host and the host
    /// actions. The host actions go to the relay as messages written to RPCSettings.ini and
    /// signalled by a named event: the host service carries them when it runs, else this
    /// window's own wait threads send them over webSockForHostList.
    /// </summary>
    public partial class CalvaBexSuit
    {
        private RPCViewer m_rpcViewer;
        private RPCWebSocketClient webSockForHostList;
        /// <summary>Relay address to its last ping in ms ("" until pinged).</summary>
        private Dictionary<string, string> m_proxyPingDict = new Dictionary<string, string>();
        private const int HOSTLIST_CHECK_INTERVAL = 600000;
        /// <summary>Signed in; the list's last fetch found no service, or no computer for the account.</summary>
        public bool ViewerLoggedIn, noInternet, NoHostForUser;
        /// <summary>Host description to the process id of the viewer connected to it.</summary>
        public static Dictionary<string, int> ViewerProcessIdForHostsDictionary = new Dictionary<string, int>();

        #region Sign-in

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            App.m_LoginPassword = password.Password;
            StartLogin(false);
        }

        private void password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && LoginButton.IsEnabled)
            {
                LoginButton_Click(sender, e);
            }
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginErrorText.Visibility = Visibility.Collapsed;
            LoginButton.IsEnabled = true;
        }

        private void username_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoginErrorText.Visibility = Visibility.Collapsed;
            LoginButton.IsEnabled = true;
            ShowRememberedUsernames();
        }

        private void username_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && UsernameIntellisense.Visibility == Visibility.Visible)
            {
                UsernameIntellisense.SelectedIndex = -1;
                UsernameIntellisense.Focus();
            }
            else if (e.Key == Key.Enter)
            {
                UsernameIntellisense.Visibility = Visibility.Collapsed;
                password.Focus();
                e.Handled = true;
            }
        }

        private void username_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowRememberedUsernames();
        }

        private void username_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!UsernameIntellisense.IsMouseOver && !UsernameIntellisense.IsKeyboardFocusWithin)
            {
                UsernameIntellisense.Visibility = Visibility.Collapsed;
            }
        }

        private void username_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowRememberedUsernames();
        }

        /// <summary>Lists the user names signed in before that start with what is typed.</summary>
        private void ShowRememberedUsernames()
        {
            string typed = username.Text.Trim();
            List<string> matches = StoredUsernameCompleteList.Where(u => u.StartsWith(typed, StringComparison.OrdinalIgnoreCase) && u != typed).ToList();
            UsernameIntellisense.ItemsSource = matches;
            UsernameIntellisense.Visibility = matches.Count > 0 && username.IsKeyboardFocused ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UsernameIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UsernameIntellisense.SelectedItem != null && !UsernameIntellisense.IsKeyboardFocusWithin)
            {
                PickUsername(UsernameIntellisense.SelectedItem.ToString());
            }
        }

        private void UsernameIntellisense_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(UsernameIntellisense, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                PickUsername(item.Content.ToString());
                e.Handled = true;
            }
        }

        private void PickUsername(string name)
        {
            username.Text = name;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            password.Focus();
        }

        private void UsernameIntellisense_MouseEnter(object sender, MouseEventArgs e) { SetHandCursor(true); }

        private void UsernameIntellisense_MouseLeave(object sender, MouseEventArgs e) { SetHandCursor(false); }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.vendor.example/rpcnew/forgotpassword"));
        }

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.vendor.example/rpcnew/signup"));
        }

        private void OldUserLoginTextBtn_Click(object sender, RoutedEventArgs e)
        {
            OldUserTextBtn_Click(sender, e);
        }

        private void TrustedClose_Click(object sender, RoutedEventArgs e)
        {
            CollapseTrustedPrompt();
        }

        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            DisableEnableControl(false);
            RPCMessageBox.UpgradeForMaxHostReached(this);
            DisableEnableControl(true);
        }

        /// <summary>The first physical address of a working network adapter, else current.</summary>
        private string GetMACAddress(string current)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    string address = adapter.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(address))
                        return address;
                }
            }
            return current;
        }

        private void GetUserType()
        {
            try
            {
                App.UserPlantype = new ServerCommunicator(this).GetUserType(username.Text.Trim());
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("GetUserType : " + ex.Message);
            }
        }

        private string GetPublicIP()
        {
            return new ServerCommunicator(this).GetPublicIP();
        }

        private void logoutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            HandleLogOut();
        }

        /// <summary>Signs out: stops the list threads and the relay socket and shows the sign-in.</summary>
        private void HandleLogOut()
        {
            Thread caller = Thread.CurrentThread;
            Dispatcher.Invoke(new Action(() =>
            {
                foreach (Thread t in new[] { SuiteWebsocketForRefreshThread, AccessTokenCheckThread, SuitePingThread, RemoveHostReceiveEventthread,
                    ChangePersonalKeyEventThread, EndSessionReceiveEventthread, RenameReceiveEventthread, SendMessageToHostEventthread })
                {
                    if (t != null && t.IsAlive && t != caller)
                        t.Abort();
                }
                if (webSockForHostList != null)
                {
                    if (webSockForHostList.isConnected)
                        webSockForHostList.CloseConnection();
                    webSockForHostList = null;
                }
                ini.Write("Login", "false", "DesktopIconClick");
                ini.Write("ViewerAT", "", "AT");
                ViewerLoggedIn = false;
                App.m_LoginPassword = string.Empty;
                App.LastReadHostList = string.Empty;
                password.Password = "";
                ClearHostsInTree();
                HostListView.Items.Refresh();
                LoginButton.IsEnabled = true;
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                LogoutMenu.Visibility = Visibility.Collapsed;
                UsernameForDisplayLabel.Text = "";
                if (notifyIcon != null && ini.Read("ServiceStarted", "General Settings").Trim() != "1")
                    notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.ERROR);
                GeneralRefreshForXaml();
                RPCSuiteLog.WriteLogFile("RPCSuite : Logout");
            }));
        }

        /// <summary>The account's password was changed elsewhere: sign out and ask for the new one.</summary>
        private void HandlePasswordChangeMsg()
        {
            HandleLogOut();
            Dispatcher.Invoke(new Action(() =>
            {
                LoginErrorText.Text = "Your password has been changed. Sign in with the new password.";
                LoginErrorText.Visibility = Visibility.Visible;
            }));
        }

        #endregion

        #region Host list

        private void AllComputerList_Click(object sender, RoutedEventArgs e)
        {
            SelectHostList("0");
        }

        private void OnlineComputerList_Click(object sender, RoutedEventArgs e)
        {
            SelectHostList("1");
        }

        private void InsessionComputerList_Click(object sender, RoutedEventArgs e)
        {
            SelectHostList("2");
        }

        private void OfflineComputerList_Click(object sender, RoutedEventArgs e)
        {
            SelectHostList("3");
        }

        private void SelectHostList(string list)
        {
            ini.Write("List", list, "General Settings");
            ShowSelectedHostList();
        }

        /// <summary>Shows the chosen list ([General Settings] List: 0 all, 1 online, 2 in session, 3 offline), filtered by the search box.</summary>
        private void ShowSelectedHostList()
        {
            List<HostListData> list;
            switch (ini.Read("List", "General Settings"))
            {
                case "1": list = OnlineList; SelectedListName.Text = "Online Computers"; break;
                case "2": list = InsessionList; SelectedListName.Text = "In Session Computers"; break;
                case "3": list = OfflineList; SelectedListName.Text = "Offline Computers"; break;
                default: list = CompleteHostList; SelectedListName.Text = "Always-ON Remote Access"; break;
            }
            string search = treeSearchBox.Text.Trim();
            HostListView.ItemsSource = search.Length == 0 ? list
                : list.Where(h => h.MachineName != null && h.MachineName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            HostListView.Items.Refresh();
            CompleteListCheck();
        }

        /// <summary>Tells an empty list, and offers unattended access when the account has no computer.</summary>
        private void CompleteListCheck()
        {
            EmptyList.Visibility = HostListView.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SetupUAccessForNoHost.Visibility = NoHostForUser && (App.IsUser || App.IsSuperAdmin)
                && ini.Read("ServiceStarted", "General Settings").Trim() != "1" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void treeSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchCloseImage.Visibility = treeSearchBox.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            ShowSelectedHostList();
        }

        private void Search_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void Search_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void BorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            treeSearchBox.Focus();
        }

        private void BorderForSearch_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The list's context menu is not for the search box.
            e.Handled = true;
        }

        private void SearchCloseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            treeSearchBox.Text = "";
        }

        private void RefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            new Thread(() => RefreshHostListView(true)).Start();
        }

        /// <summary>
        /// Fetches the list again (full: with the token check; else the refresh that reports the
        /// changes) and shows it; the changes are toasted when [General Settings] Notify is 1.
        /// </summary>
        private void RefreshHostListView(bool full)
        {
            if (m_rpcViewer == null || IgnoreAutoRefresh || !ViewerLoggedIn)
                return;
            List<HostListData> online = new List<HostListData>(), insession = new List<HostListData>(), offline = new List<HostListData>(), complete = new List<HostListData>();
            Dictionary<string, string> changes = new Dictionary<string, string>();
            bool enabledHost = false, selfOnline = false, ok;
            try
            {
                ok = full ? m_rpcViewer.RefreshHostList(MACID, ref online, ref insession, ref offline, ref complete, ref enabledHost, ref changes, ref selfOnline)
                          : m_rpcViewer.AutoRefreshHostList(MACID, ref online, ref insession, ref offline, ref complete, ref enabledHost, ref changes, ref selfOnline);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Host list refresh : " + ex.Message);
                return;
            }
            if (!ok)
            {
                HandlePasswordChangeMsg();
                return;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                InternetIssueMessage.Visibility = noInternet ? Visibility.Visible : Visibility.Collapsed;
                if (noInternet || updatingConnectionStatus)
                    return;
                OnlineList.Clear(); OnlineList.AddRange(online);
                InsessionList.Clear(); InsessionList.AddRange(insession);
                OfflineList.Clear(); OfflineList.AddRange(offline);
                CompleteHostList.Clear(); CompleteHostList.AddRange(complete);
                bSelfCompterOnline = selfOnline;
                ShowSelectedHostList();
                if (ini.Read("Notify", "General Settings") == "1")
                {
                    foreach (KeyValuePair<string, string> item in changes.Take(2))
                    {
                        ToastPopUp_New popUp = new ToastPopUp_New("", (item.Key.Length > 10 ? item.Key.Substring(0, 9) + "..." : item.Key) + " is " + item.Value, NotificationType.Information, true);
                        popUp.Show();
                        DispatcherTimer close = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                        close.Tick += (s, a) => { close.Stop(); popUp.Close(); };
                        close.Start();
                    }
                }
            }));
        }

        /// <summary>
        /// The list refresh: keeps a socket to the best relay open, and each message the relay
        /// sends on the account's computers refreshes the list; without a relay it polls.
        /// </summary>
        private void StartNewWebsockAutoRefresh()
        {
            while (true)
            {
                try
                {
                    string relay = BestProxy();
                    if (relay != string.Empty && (webSockForHostList == null || !webSockForHostList.isConnected))
                    {
                        ConnectHostListSocket(relay);
                    }
                    if (webSockForHostList != null && webSockForHostList.isConnected)
                    {
                        webSockForHostList.RecieveDataAsString();
                    }
                    else
                    {
                        Thread.Sleep(60000);
                    }
                    RefreshHostListView(false);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Host list socket : " + ex.Message);
                    Thread.Sleep(60000);
                }
            }
        }

        private void ConnectHostListSocket(string relay)
        {
            string url = string.Format("wss://{0}/proxy/connect?username={1}&action=start_viewer&machine_id={2}&auth=true&token={3}",
                relay, Uri.EscapeDataString(Username ?? string.Empty), Uri.EscapeDataString(MACID), Uri.EscapeDataString(ini.Read("ViewerAT", "AT")));
            string proxyPath = null, proxyUser = string.Empty, proxyPwd = string.Empty;
            string proxytype = ini.Read("proxytype", "Proxy Settings");
            if ((proxytype == "1" || proxytype == "2") && ini.Read("proxyip", "Proxy Settings") != string.Empty)
            {
                proxyPath = "http://" + ini.Read("proxyip", "Proxy Settings") + ":" + ini.Read("proxyport", "Proxy Settings");
                proxyUser = ini.Read("username", "Proxy Settings");
                proxyPwd = ini.Read("password", "Proxy Settings");
            }
            webSockForHostList = new RPCWebSocketClient(url, proxyPath, proxyUser, proxyPwd);
            for (int wait = 0; wait < 200 && !webSockForHostList.isConnected; wait++)
            {
                Thread.Sleep(100);
            }
            RPCSuiteLog.WriteLogFile("Host list socket to " + relay + " connected: " + webSockForHostList.isConnected);
        }

        /// <summary>Checks the sign-in now and then with a full refresh; a refused one signs out.</summary>
        private void CheckIfATValidThread()
        {
            while (true)
            {
                Thread.Sleep(HOSTLIST_CHECK_INTERVAL);
                RefreshHostListView(true);
            }
        }

        #endregion

        #region Relays

        /// <summary>Loads the relays of the sign-in ([General Settings] ProxyList) with their last pings (ProxyRtt).</summary>
        private void LoadProxyDict()
        {
            Dictionary<string, string> pings = new Dictionary<string, string>();
            foreach (string relay in ini.Read("ProxyList", "General Settings").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                pings[relay.Trim()] = string.Empty;
            }
            try
            {
                Dictionary<string, object> kept = new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(ini.Read("ProxyRtt", "General Settings")) as Dictionary<string, object>;
                if (kept != null)
                {
                    foreach (KeyValuePair<string, object> item in kept.Where(k => pings.ContainsKey(k.Key)))
                        pings[item.Key] = Convert.ToString(item.Value);
                }
            }
            catch (ArgumentException)
            {
            }
            m_proxyPingDict = pings;
        }

        /// <summary>Pings every relay once and keeps the times in [General Settings] ProxyRtt.</summary>
        private void StartPingForProxies()
        {
            LoadProxyDict();
            Dictionary<string, string> pings = new Dictionary<string, string>(m_proxyPingDict);
            foreach (string relay in pings.Keys.ToList())
            {
                try
                {
                    PingReply reply = new Ping().Send(relay, 3000);
                    if (reply.Status == IPStatus.Success)
                        pings[relay] = reply.RoundtripTime.ToString();
                }
                catch (PingException ex)
                {
                    RPCSuiteLog.WriteLogFile("Ping " + relay + " : " + ex.Message);
                }
            }
            m_proxyPingDict = pings;
            ini.Write("ProxyRtt", new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(pings), "General Settings");
        }

        /// <summary>The last ping of the relay in ms, or "" when it has none.</summary>
        private string GetProxyPingValue(string proxy)
        {
            string ping;
            return proxy != null && m_proxyPingDict.TryGetValue(proxy.Trim(), out ping) ? ping : string.Empty;
        }

        /// <summary>The relay with the shortest ping, the first one when none is pinged, or "".</summary>
        private string BestProxy()
        {
            int ms;
            KeyValuePair<string, string> best = m_proxyPingDict.OrderBy(p => int.TryParse(p.Value, out ms) ? ms : int.MaxValue).FirstOrDefault();
            return best.Key ?? string.Empty;
        }

        #endregion

        #region Connect and host actions

        private bool ConnectToHost(string hostDesc, string hostKey, string p2pServerAddr, bool hasLocalProxy, bool supportsSound, string hostVersion, string machineID, string userTopic, string hostOSDetail)
        {
            // What the viewer reads of the host beside its command line goes to the host's section,
            // as its relays do.
            ini.Write("IntegratedSound", supportsSound ? "1" : "0", hostDesc);
            ini.Write("HostVersion", hostVersion, hostDesc);
            ini.Write("MachineID", machineID, hostDesc);
            ini.Write("UserTopic", userTopic, hostDesc);
            ini.Write("HostOS", hostOSDetail, hostDesc);
            ViewerProcessIdForHostsDictionary.Remove(hostDesc);
            m_rpcViewer.ConnectToHost(hostDesc, hostKey, p2pServerAddr, hasLocalProxy);
            return ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc);
        }

        /// <summary>Asks for a host's key in the embedded prompt; cancelled when the user gives none.</summary>
        private string EnterHostKey(string hostDesc, string errorMsg, ref bool cancelled)
        {
            DisableEnableControl(false);
            App._result = false;
            PromptForHostKey.NewHostKey = string.Empty;
            bool given = PromptForHostKey.ShowPromptForHostKey(hostDesc, errorMsg);
            DisableEnableControl(true);
            cancelled = !given;
            return given ? PromptForHostKey.NewHostKey : string.Empty;
        }

        private static HostListData HostOf(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element == null ? null : element.DataContext as HostListData;
        }

        /// <summary>The host a menu item or a row's button acts on.</summary>
        private HostListData SelectedHost(object sender)
        {
            return HostOf(sender) ?? HostListView.SelectedItem as HostListData;
        }

        private void HostConnectButton_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = HostOf(sender);
            if (host != null)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ConnectFunction(host);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>Closes the viewer of the row's host and puts the row back.</summary>
        private void HostCloseViewerButton_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = HostOf(sender);
            if (host == null)
                return;
            int processId;
            if (ViewerProcessIdForHostsDictionary.TryGetValue(host.MachineName, out processId))
            {
                ViewerProcessIdForHostsDictionary.Remove(host.MachineName);
                try
                {
                    Process.GetProcessById(processId).Kill();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Close viewer of " + host.MachineName + " : " + ex.Message);
                }
            }
            ResetHostRow(host);
        }

        private void ResetHostRow(HostListData host)
        {
            host.ShowAnimation = Visibility.Collapsed;
            host.CloseViewerButtonEnable = true;
            host.ArrowIcon = "/Resources/downarrow.png";
            host.ShowArrowIcon = Visibility.Collapsed;
            host.GridBgColour = "#FFFFFF";
            host.GridHeight = 50;
            host.ShowConnectionStatus = Visibility.Collapsed;
            host.ConnectionStatus = "";
            host.ShowConnectButton = host.MachineStatus == 1 ? Visibility.Visible : Visibility.Collapsed;
            host.ShowState = Visibility.Visible;
            updatingConnectionStatus = false;
        }

        /// <summary>
        /// A viewer's status for a host in the list: 1011 connected, 1015 incorrect key, 1021 key
        /// locked, 1014 the viewer's own text, 1016/1017 failed, 1002/1018 ended; any other status
        /// shows its message.
        /// </summary>
        private void UpdateOnlineList(string statusID, string hostDesc, string msg, string color)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                foreach (HostListData host in CompleteHostList.Concat(OnlineList).Concat(InsessionList).Where(h => h.MachineName == hostDesc))
                    ShowViewerStatus(host, statusID, msg, color);
                HostListView.Items.Refresh();
            }));
        }

        private void ShowViewerStatus(HostListData host, string statusID, string msg, string color)
        {
            host.ShowConnectionStatus = Visibility.Visible;
            if (!string.IsNullOrEmpty(color))
                host.ConnectionStatusColor = color;
            switch (statusID)
            {
                case "1011":
                    host.ShowAnimation = Visibility.Collapsed;
                    host.ConnectionStatus = "Connected";
                    updatingConnectionStatus = false;
                    break;
                case "1015":
                case "1021":
                    ResetHostRow(host);
                    host.HostKey = "";
                    host.ShowTextBox = Visibility.Visible;
                    host.ErrorHostKey = statusID == "1015" ? "Incorrect Key" : "Invalid key. Please try again after 2 mins";
                    host.ShowErrorHostKey = Visibility.Visible;
                    break;
                case "1014":
                case "1016":
                case "1017":
                    ResetHostRow(host);
                    host.ShowConnectionStatus = Visibility.Visible;
                    host.ConnectionStatus = statusID == "1014" ? msg : "Unable to connect. Try again.";
                    break;
                case "1002":
                case "1018":
                    ViewerProcessIdForHostsDictionary.Remove(host.MachineName);
                    ResetHostRow(host);
                    break;
                default:
                    host.ConnectionStatus = msg;
                    break;
            }
        }

        private void SearchOnlineHostListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ListViewItem row = ItemsControl.ContainerFromElement(HostListView, e.OriginalSource as DependencyObject) as ListViewItem;
            HostListData host = row == null ? null : row.DataContext as HostListData;
            if (host == null)
            {
                e.Handled = true;
                return;
            }
            HostListView.SelectedItem = host;
            bool admin = App.IsUser || App.IsSuperAdmin;
            bool self = host.SelfComputer == Visibility.Visible;
            ContextMenuPersonalKey.IsEnabled = self || host.AllowPasswordChange == "1";
            ContextMenuRename.IsEnabled = admin && host.AllowRename && host.MachineStatus == 1;
            ContextMenuRemove.IsEnabled = admin && !self;
            ContextMenuRemoteReboot.IsEnabled = ContextMenuRemoteRebootSafe.IsEnabled = admin && !self && host.MachineStatus == 1;
        }

        /// <summary>
        /// Sets, changes or removes the Personal Key: for this computer in [RegSettings] Access
        /// Password for the host service, for another host as a message to that host.
        /// </summary>
        private void ContextMenuPersonalKey_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = SelectedHost(sender);
            if (host == null)
                return;
            bool self = host.SelfComputer == Visibility.Visible;
            string currentKey = string.Empty;
            if (self && ini.Read("Access Password", "RegSettings") != string.Empty)
                DecryptPasswords(ini.Read("Access Password", "RegSettings"), ref currentKey);
            int type = self && (currentKey == string.Empty || currentKey == "0000") ? 0 : (App.IsSuperAdmin ? 1 : 2);
            DisableEnableControl(false);
            App._result = false;
            PersonalKey.NewHostKey = string.Empty;
            bool changed = PersonalKey.ShowPersonalKey(type, host.MachineName);
            DisableEnableControl(true);
            if (!changed)
                return;
            string newKey = PersonalKey.NewHostKey == "RMV" ? string.Empty : PersonalKey.NewHostKey;
            if (self)
            {
                string encKey = string.Empty;
                EncryptPasswords(newKey, ref encKey);
                ini.Write("Access Password", encKey, "RegSettings");
                PostRelayMessage("PersonalKeyChange", @"Global\RPCPersonalKeyChange", "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"key_changed\":\"1\"}}");
            }
            else
            {
                PostRelayMessage("PersonalKeyChange", @"Global\RPCPersonalKeyChange", MessageToHost(host, "\"type\":\"change_key\",\"key\":\"" + HttpUtility.JavaScriptStringEncode(newKey) + "\""));
                StoreNewKey(host.MachineName, newKey);
            }
        }

        private void ContextMenuRename_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = SelectedHost(sender);
            if (host == null)
                return;
            string result = string.Empty;
            string newName = ChangeComputerName(this, host.MachineName, string.Empty, ref result);
            RenameComputer = null;
            if (string.IsNullOrEmpty(newName) || newName == "failed" || newName == host.MachineName)
                return;
            if (host.SelfComputer == Visibility.Visible)
                ini.Write("Host Description", newName, "RegSettings");
            PostRelayMessage("RenameHost", @"Global\RPCRenameHost", MessageToHost(host, "\"type\":\"rename\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(newName) + "\""));
        }

        private void ContextMenuRemove_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = SelectedHost(sender);
            if (host == null)
                return;
            DisableEnableControl(false);
            bool sure = RPCMessageBox.ShowHandlerDialog("Are you sure you want to remove " + host.MachineName + " from your account?", 3, "CalvaBex Confirmation");
            DisableEnableControl(true);
            if (!sure)
                return;
            PostRelayMessage("RemoveHost", @"Global\RPCRemoveHost", "{\"message_type\":\"REMOVE_HOST\",\"machine_id\":\"" + HttpUtility.JavaScriptStringEncode(host.MachineID ?? "")
                + "\",\"host_description\":\"" + HttpUtility.JavaScriptStringEncode(host.MachineName) + "\"}");
            foreach (List<HostListData> list in new[] { CompleteHostList, OnlineList, InsessionList, OfflineList })
                list.RemoveAll(h => h.MachineName == host.MachineName);
            ShowSelectedHostList();
        }

        /// <summary>Reboots the host, into safe mode from the safe item.</summary>
        private void ContextMenuRemoteReboot_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = SelectedHost(sender);
            if (host == null)
                return;
            bool safe = sender == ContextMenuRemoteRebootSafe || sender == HostContextMenuRemoteRebootSafe;
            DisableEnableControl(false);
            bool sure = RPCMessageBox.ShowHandlerDialog("Are you sure you want to reboot " + host.MachineName + (safe ? " in safe mode?" : "?"), 3, "CalvaBex Confirmation");
            DisableEnableControl(true);
            if (sure)
                PostRelayMessage("MessageTo Broadcast", @"Global\RPCMessageToHost", MessageToHost(host, "\"type\":\"reboot\",\"safe\":\"" + (safe ? "1" : "0") + "\""));
        }

        private void HostEndSessionButton_Click(object sender, RoutedEventArgs e)
        {
            HostListData host = HostOf(sender);
            if (host != null)
                PostRelayMessage("EndSession", @"Global\RPCEndSession", MessageToHost(host, "\"type\":\"end_session\""));
        }

        private static string MessageToHost(HostListData host, string details)
        {
            return "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + HttpUtility.JavaScriptStringEncode(host.MachineID ?? "") + "\",\"to_username\":\""
                + HttpUtility.JavaScriptStringEncode(host.UserTopic ?? "") + "\",\"message_details\":{" + details + ",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(host.MachineName) + "\"}}";
        }

        /// <summary>Hands a message for the relay on: written under the user in section, then the event is set.</summary>
        private void PostRelayMessage(string section, string eventName, string message)
        {
            ini.Write(ini.Read("Username", "DesktopIconClick"), message, section);
            using (EventWaitHandle request = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                request.Set();
            }
        }

        /// <summary>Each time eventName is set, sends the message of section over the host-list socket.</summary>
        private void SendRelayMessages(string section, string eventName, bool refresh)
        {
            EventWaitHandle request = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            while (true)
            {
                request.WaitOne();
                request.Reset();
                string message = ini.Read(ini.Read("Username", "DesktopIconClick"), section);
                if (message != string.Empty && webSockForHostList != null && webSockForHostList.isConnected)
                {
                    try
                    {
                        webSockForHostList.SendData(message);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        RPCSuiteLog.WriteLogFile("Relay message of " + section + " not sent");
                    }
                }
                if (refresh)
                    RefreshHostListView(true);
            }
        }

        private void RemoveHostReceiveEvent()
        {
            SendRelayMessages("RemoveHost", @"Global\RPCRemoveHost", true);
        }

        private void WaitForPersonalKeyChangeEvent()
        {
            SendRelayMessages("PersonalKeyChange", @"Global\RPCPersonalKeyChange", false);
        }

        private void EndSessionReceiveEvent()
        {
            SendRelayMessages("EndSession", @"Global\RPCEndSession", true);
        }

        private void RenameHostReceiveEvent()
        {
            SendRelayMessages("RenameHost", @"Global\RPCRenameHost", true);
        }

        private void SendMessageToHostEvent()
        {
            SendRelayMessages("MessageTo Broadcast", @"Global\RPCMessageToHost", false);
        }

        #endregion
    }
}
