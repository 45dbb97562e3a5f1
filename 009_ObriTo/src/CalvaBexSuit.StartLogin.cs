/*
 * Runs the window's login flow from start to finish. StartLogin checks the typed username and
 * makes sure a lasting machine ID exists in the ini file. It then asks the RPC viewer to log in
 * and acts on the integer result code it gets back. On success it reads the account-role flags,
 * loads and binds the host lists, restarts the background listener threads, sets the tray icon and
 * saves the known usernames to XML. If any of that throws, SimulateLoggedIn repeats the same
 * success steps using only values cached in the ini file. The smaller helpers clear the host
 * collections, switch the visible grids, check email text, Base64-encode passwords and hand a
 * selected host to ConnectToHost.
 */
using Microsoft.Win32;
using ObriTo.RPC_Components;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using DrawingColor = System.Drawing.Color;
using FormsApplication = System.Windows.Forms.Application;
using Cursors = System.Windows.Input.Cursors;
using System.ComponentModel;
using Size = System.Windows.Size;
using System.Windows.Media.Animation;
using ObriTo;
using Prop = ObriTo.Properties;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Ping = System.Net.NetworkInformation.Ping;
using System.Windows.Markup;

namespace ObriTo
{
    // ObriTo: Main partial class to login
    // Splitted to increase readability as per new design
    public partial class CalvaBexSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {

        #region - - -  Login - - - 

        /// <summary>
        /// Works on WPF controls and on Mouse.OverrideCursor directly, so it has to run on the
        /// window's dispatcher thread. When bFromDesktopClick is true, the username is taken from
        /// the ini section DesktopIconClick instead of the text box, and the StoredValues.xml
        /// username list is left unchanged.
        /// </summary>
        public void StartLogin (bool bFromDesktopClick)
        {
            // Stays false for the whole method and is only passed as the last argument of
            // LoginAndDisplayHostList.
            bool aT = false;
            // Resets the visible state left by any earlier attempt, so a failed or repeated login
            // starts from the plain login grid with no host list shown.
            this.NoHostForUser = false;
            this.SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
            // The wait cursor is cleared in the finally block on every exit path. Only when the
            // method runs to its end is it then set to Arrow.
            Mouse.OverrideCursor = Cursors.Wait;
            this.UsernameIntellisense.Visibility = Visibility.Collapsed;
            this.LoggedInGrid.Visibility = Visibility.Collapsed;
            this.LoginGrid.Visibility = Visibility.Visible;
            // Clears the cached host-list text, so nothing read during an earlier session is
            // reused after this login.
            App.LastReadHostList = String.Empty;

            try
            {
                this.OldUserLoginText.Visibility = Visibility.Collapsed;
                // Forgets the hosts from the last session that were still marked as trying to
                // connect, and clears the status-update flag, so the new host list does not
                // inherit them.
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;
                if (bFromDesktopClick == true)
                {
                    // Reads the name that a past successful login stored under the same key and
                    // section (written further down on success), so a desktop-icon start logs in
                    // as that user.
                    username.Text = ini.Read("Username", "DesktopIconClick");
                }
                // The viewer is created once and then reused on later logins. So the null check
                // below can only fail if this constructor throws, and that exception goes to the
                // outer catch.
                if (m_rpcViewer == null)
                {
                    m_rpcViewer = new RPCViewer(this);
                }
                RPCSuiteLog.WriteLogFile("RPCSuite : Login : Start");
                // Strip whitespaces
                if (this.username.Text != this.username.Text.Trim())
                {
                    // Trims the text box in place, so every later use, including the per-user ini
                    // section names and the saved username list, sees the trimmed value.
                    this.username.Text = this.username.Text.Trim();
                }

                // Names longer than 20 characters are shown as their first 17 characters plus
                // "...", which is 20 characters in all. A 25-character name becomes 17 characters
                // and "...", and the full name goes into the tooltip.
                if (this.username.Text.Length > 20)
                {
                    string usernameTrim = this.username.Text.Substring(0, 17);
                    this.UsernameForDisplayLabel.Text = (usernameTrim) + "...";
                    this.UsernameDisplayStack.ToolTip = (this.username.Text.Trim());
                }
                else
                {
                    this.UsernameForDisplayLabel.Text = this.username.Text;
                }

                // Runs after the display label is set, but before any network call or ID work. The
                // return still passes through finally, which clears the cursor.
                if (this.username.Text.Trim().Length == 0)
                {
                    this.username.Focus();
                    this.LoginErrorText.Text = "Enter your Email address.";
                    this.LoginErrorText.Visibility = Visibility.Visible;
                    this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                    return;
                }

                if (m_rpcViewer != null)
                {
                    try
                    {
                        // Empties the four host collections before login, because the login call
                        // and PopulateAndDisplayHostList fill these same instances by ref.
                        this.ClearHostsInTree();

                        ServerCommunicator serverCommunicator = new ServerCommunicator(this);
                        #region new_MACID

                        // Picks the machine ID in this order: the value already in this field,
                        // then the ini key ID under General Settings, then GetMACAddress. Whatever
                        // is found is stored back in the ini file, so later runs send the same ID.
                        if (String.IsNullOrEmpty(this.MACID))
                        {
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                this.MACID = GetMACAddress(MACID);
                                if (!String.IsNullOrEmpty(this.MACID))
                                {
                                    ini.Write("ID", MACID, "General Settings");
                                }
                            }
                            else
                            {
                                this.MACID = ini.Read("ID", "General Settings").Trim();
                            }
                        }
                        // This fallback is reached only when GetMACAddress returned nothing. A
                        // random 12-character uppercase string is then stored under the same ini
                        // key, so it stays fixed across restarts.
                        if (String.IsNullOrEmpty(this.MACID))
                        {
                            this.MACID = App.RandomString(12).ToUpper();

                            if (!String.IsNullOrEmpty(this.MACID))
                            {
                                ini.Write("ID", MACID, "General Settings");
                            }
                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + (" MACID API failed ..creating 12 digits random number"));
                        }
                        #endregion
                        RPCSuiteLog.WriteLogFile("ProxyFullListArray 12: ");
                        // Loads the proxy dictionary and then fills the two credential strings by
                        // ref. Both strings start empty and are passed to the login call as they
                        // stand.
                        this.LoadProxyDict();

                        string proxyUser = string.Empty;
                        string proxyPassword = string.Empty;
                        GetProxyCredentials(ref proxyUser, ref proxyPassword);
                        // Returns a status code that the branches below handle. 1 and -3 mean
                        // success, -1 means no internet, -2 means an older client is needed, -5
                        // means an old account and -6 means a trusted-device prompt. Any other
                        // value leads either to the password-changed view or to the
                        // invalid-credentials message. The host lists, the new-account flag and
                        // the current host list are filled by ref.
                        int result = m_rpcViewer.LoginAndDisplayHostList(MACID, username.Text, App.m_LoginPassword,
                             ref OnlineList, ref InsessionList, ref OfflineList, ref m_isNewAccount, ref m_currentHostList, proxyUser, proxyPassword,aT);
                        bool refreshHost = false;
                        if (result == 1 || result == -3)
                        {
                            refreshHost = true;
                            // TO get the user plan type and sub admins licences con be applicable or corporate
                            //This will get the user type applicable or corporate
                            if (ini.Read("PlanType", "General Settings") == "Free User")
                            {
                                // For accounts cached as Free User, GetUserType is called to get
                                // the current plan after every successful login, before the role
                                // flags are read below.
                                RPCSuiteLog.WriteLogFile("AutoLogin called plan type : Free User ::  Calling GetUserType to get latest user plan.");
                                GetUserType();
                            }

                        }
                        // On a failed result from a desktop-icon start, where the local service is
                        // configured (type 2 or 3) and started, HasPasswordChanged is set. This
                        // sends a later unmatched code to the password-changed view instead of the
                        // error text. Codes -1, -2, -5 and -6 still show their own messages,
                        // because their branches are checked first.
                        if (refreshHost == false)
                        {
                            if (bFromDesktopClick == true)
                            {
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        App.HasPasswordChanged = true;
                                    }
                                }
                            }
                            if (App.HasPasswordChanged == false)
                            {
                                // Clears the saved login flag unless a password change is being
                                // handled, so the next desktop-icon start does not count as a
                                // logged-in user.
                                ini.Write("Login", "false", "DesktopIconClick");
                            }
                        }
                        if (result == 1 || result == -3) // Login success
                        {

                            #region Account type

                            // Each role flag is read from an ini section named after the user and
                            // is true only for the exact value "1". A missing key gives false. The
                            // four checks here do not depend on each other, so more than one flag
                            // can end up true.
                            if (ini.Read("SubUser", username.Text).Trim() == "1")
                                App.IsSubUser = true;
                            else
                                App.IsSubUser = false;

                            if (ini.Read("SuperAdmin", username.Text).Trim() == "1")
                                App.IsSuperAdmin = true;
                            else
                                App.IsSuperAdmin = false;

                            if (ini.Read("User", username.Text).Trim() == "1")
                                App.IsUser = true;
                            else
                                App.IsUser = false;

                            if (ini.Read("SubAdmin", username.Text).Trim() == "1")
                                App.IsSubAdmin = true;
                            else
                                App.IsSubAdmin = false;

                            #endregion

                            ini.Write("Login", "true", "DesktopIconClick");
                            ini.Write("RememberAutoLogin", "0", "General Settings");
                            this.ViewerLoggedIn = true;
                            ini.Write("Username", this.username.Text, "DesktopIconClick");
                            if(ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    // The auto-enable authentication thread starts only when the
                                    // local service is configured and started, the cached plan is
                                    // Free User, and App.LAccountType() returns "1". It runs on
                                    // its own STA thread, so the login does not wait for it.
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                                    {
                                            Thread autoEnableThread = new Thread(AutoLoginEnableAuthentication);
                                            autoEnableThread.SetApartmentState(ApartmentState.STA);
                                            autoEnableThread.Start();
                                    }
                                }
                            }
                            refreshHost = true; 
                            Username = this.username.Text.Trim();

                            try
                            {
                                // Writes "0" to the List setting, the value the log message names
                                // as the online tab. A failed write is only logged, so login goes
                                // on.
                                ini.Write("List", "0", "General Settings");
                            }
                            catch (Exception e)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
                            }

                            // Only plain users and super admins can see the Configure Now panel.
                            // If this machine already runs the service (type 2 or 3, started),
                            // that panel and Sign Up are both hidden. In that case the
                            // display-driver controls are shown on Windows 10 only.
                            if (App.IsUser || App.IsSuperAdmin)
                            {
                                this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Visible;
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                                    this.SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                                    if (IsWindows10() == true)
                                    {
                                        InstallDisplayDriver.Visibility = System.Windows.Visibility.Visible;
                                        DriverLabel.Visibility = System.Windows.Visibility.Visible;
                                        // The button text follows the stored InstallDisplayDriver
                                        // flag. A value of "1" offers Uninstall, and any other
                                        // value offers Install.
                                        if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                        {
                                            this.InstallDisplayDriver.Content = "Uninstall...";
                                        }
                                        else
                                        {
                                            this.InstallDisplayDriver.Content = "Install...";
                                        }
                                    }
                                    else
                                    {
                                        InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                                        DriverLabel.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                }
                            }
                            else
                            {
                                this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                                this.SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                            }

                            // PopulateAndDisplayHostList fills this dictionary with host name to
                            // status text. It feeds the change toasts further down.
                            Dictionary<string, string> nameAndStatusChangeListDict = new Dictionary<string, string>();


                            string hostListStatus = "";
                            string hostList = "";
                            string hostDetails = "";
                            string viewerAccessToken = ini.Read("ViewerAT", "AT");
                            // Gets the host list in a second request, made after login. It uses
                            // the viewer access token stored in the AT section, the typed username
                            // and the password box value. The status, list and details come back
                            // through the ref strings.
                            serverCommunicator.GetHostList(viewerAccessToken, username.Text, password.Password, ref hostListStatus, ref hostList, ref hostDetails);

                            bool dataPopulated = false;
                            // Parses the host list and details into the four bound collections. It
                            // also sets dataPopulated, the status-change dictionary and
                            // bSelfCompterOnline.
                            m_rpcViewer.PopulateAndDisplayHostList(hostList, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, hostDetails,ref dataPopulated, ref nameAndStatusChangeListDict, ref bSelfCompterOnline);

                            //Start websocket recv thread
                            if (!(ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                || ini.Read("ServiceStarted", "General Settings").Trim() != "1")
                            {
                                // These listener threads start only when this machine is not
                                // running the service (type not 2 or 3, or not started). Each one
                                // follows the same pattern: abort the old thread if it is still
                                // alive, then start a new STA thread in the same field. This keeps
                                // repeated logins from leaving two copies of one listener running.
                                if (SuiteWebsocketForRefreshThread != null)
                                    if (SuiteWebsocketForRefreshThread.IsAlive)
                                        SuiteWebsocketForRefreshThread.Abort();


                                SuiteWebsocketForRefreshThread = new Thread(StartNewWebsockAutoRefresh);
                                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                                SuiteWebsocketForRefreshThread.Start();


                                if (AccessTokenCheckThread != null)
                                    if (AccessTokenCheckThread.IsAlive)
                                        AccessTokenCheckThread.Abort();

                                AccessTokenCheckThread = new Thread(CheckIfATValidThread);
                                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                                AccessTokenCheckThread.Start();

                                if (SuitePingThread != null)
                                    if (SuitePingThread.IsAlive)
                                        SuitePingThread.Abort();

                                SuitePingThread = new Thread(StartPingForProxies);
                                SuitePingThread.SetApartmentState(ApartmentState.STA);
                                SuitePingThread.Start();

                                if (RemoveHostReceiveEventthread != null)
                                    if (RemoveHostReceiveEventthread.IsAlive)
                                        RemoveHostReceiveEventthread.Abort();

                                RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                RemoveHostReceiveEventthread.Start();

                                // The personal-key change listener is started only for super
                                // admins. For other roles, any thread left from an earlier
                                // super-admin login is not touched here.
                                if (App.IsSuperAdmin == true)
                                {
                                    if (ChangePersonalKeyEventThread != null)
                                        if (ChangePersonalKeyEventThread.IsAlive)
                                            ChangePersonalKeyEventThread.Abort();

                                    ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                                    ChangePersonalKeyEventThread.Start();
                                }
                                if (EndSessionReceiveEventthread != null)
                                    if (EndSessionReceiveEventthread.IsAlive)
                                        EndSessionReceiveEventthread.Abort();

                                EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                EndSessionReceiveEventthread.Start();

                                if (RenameReceiveEventthread != null)
                                    if (RenameReceiveEventthread.IsAlive)
                                        RenameReceiveEventthread.Abort();

                                RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                RenameReceiveEventthread.Start();

                                if (SendMessageToHostEventthread != null)
                                    if (SendMessageToHostEventthread.IsAlive)
                                        SendMessageToHostEventthread.Abort();

                                SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
                                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                                SendMessageToHostEventthread.Start();
                            }
                            // Keeps the credentials in fields for later use by other code.
                            // InitHostTree then hides the login grid and shows either the host
                            // list or the password-changed grid.
                            this.RefreshIcon.Visibility = Visibility.Collapsed;
                            m_viewerUsername = this.username.Text;
                            m_viewerPassword = this.password.Password;

                            InitHostTree();
                            // Items.Refresh is needed because setting ItemsSource to the same
                            // collection instance it already holds does not rebuild the view. The
                            // refresh makes the list show the newly filled entries.
                            this.HostListView.ItemsSource = this.CompleteHostList;
                            this.HostListView.Items.Refresh();
                            this.SelectedListName.Text = "Always-ON Remote Access";

                            CompleteListCheck();

                            // The tray icon shows IN_SESSION when the InSession setting is "1",
                            // and LOGGED_IN when the service is configured and started. In every
                            // other case, including a machine with no configured service, it shows
                            // ERROR.
                            if (notifyIcon != null)
                            {
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        this.HostListView.Margin = new Thickness(0, 0, 0, 0);
                                        if (ini.Read("InSession", "General Settings") == "1")
                                        {
                                            notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.IN_SESSION);
                                        }
                                        else
                                        {
                                            notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.LOGGED_IN);
                                        }

                                    }
                                    else
                                    {
                                        notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.ERROR);
                                    }
                                }
                                else
                                {
                                    notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.ERROR);
                                }
                            }

                            // Shows change toasts only when Notify is "1" and some statuses
                            // changed. The counter goes up before it is checked, so at most two
                            // entries are queued and the third pass stops the loop.
                            if (nameAndStatusChangeListDict.Count > 0 && ini.Read("Notify", "General Settings") == "1")
                            {
                                ChangeListQueue.Clear();
                                int count = 0;
                                foreach (KeyValuePair<string, string> item in nameAndStatusChangeListDict)
                                {
                                    count++;
                                    if (count > 2)
                                        break;
                                    string shortName = string.Empty;
                                    // Names longer than 10 characters are cut to 9 characters plus
                                    // "...". For example "OfficeDesktop" (13 characters) becomes
                                    // "OfficeDes...", while a name of exactly 10 characters is
                                    // left whole.
                                    if (item.Key.Length > 10)
                                    {
                                        shortName = item.Key.Substring(0, 9) + "...";
                                    }
                                    else
                                    {
                                        shortName = item.Key;
                                    }
                                    string message = shortName + " is " + item.Value;
                                    ChangeListQueue.Enqueue(message);
                                }

                                while (ChangeListQueue.Count > 0)
                                {
                                    // msg is declared inside the loop body, so each thread's
                                    // lambda captures its own message and not the last one
                                    // dequeued.
                                    string msg = ChangeListQueue.Dequeue();

                                    // Each toast gets its own thread, so the 5000 ms display time
                                    // does not block the UI thread. The popup is created and
                                    // closed through Dispatcher.Invoke because WPF windows can
                                    // only be used on their dispatcher thread.
                                    new Thread(() =>
                                    {
                                        ToastPopUp_New popUp = null;

                                        Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                        {
                                            popUp = new ToastPopUp_New("", msg, NotificationType.Information, true);
                                            popUp.Show();
                                        });

                                        Thread.Sleep(5000);

                                        Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                        {
                                            popUp.Close();
                                            popUp = null;
                                        });

                                    }).Start();
                                }
                                // A short pause on the calling thread after all toast threads have
                                // been started.
                                Thread.Sleep(10);
                            }

                            try
                            {
                                // Only typed logins update the saved list. A username is added
                                // once, then the whole XML file is rewritten with every stored
                                // session ID and username, replacing the earlier contents.
                                if (!bFromDesktopClick)
                                {
                                    if (!StoredUsernameCompleteList.Contains(this.username.Text.Trim()))
                                    {
                                        StoredUsernameCompleteList.Add(username.Text.Trim());
                                    }
                                    string dataPath = App.dataPath;
                                    XElement xml = new XElement("Data",
                                            new XElement("SessionIDs",
                                            from sessionID in StoredSessionIDCompleteList
                                            select new XElement("sessionID", sessionID)),
                                            new XElement("Usernames",
                                            from name in StoredUsernameCompleteList
                                            select new XElement("Username", name)));

                                    // Any exception from building or saving the file is caught and
                                    // ignored, so the logged-in labels below are still shown.
                                    xml.Save(dataPath + @"StoredValues.xml");
                                }
                            }
                            catch (Exception e)
                            {
                            }


                            this.LoggedInLabel.Visibility = Visibility.Visible;
                            this.LoginLabel.Visibility = Visibility.Collapsed;
                            this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                            this.LogoutMenu.Visibility = Visibility.Visible;
                            RPCSuiteLog.WriteLogFile("RPCSuite : Login : Success");
                        }
                        else if (result == -1)
                        {
                            // Code -1. The user is asked to check the connection, and the login
                            // grid stays visible.
                            this.LoginErrorText.Text = "Make sure you are connected to the internet";
                            this.LoginErrorText.Visibility = Visibility.Visible;

                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " No Internet Connection");
                        }
                        else if (result == -2)
                        {
                            this.LoginErrorText.Text = "Please download an older version of CalvaBex for using this account.";
                            this.LoginErrorText.Visibility = Visibility.Visible;

                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Please download an older version of CalvaBex for using this account.");
                        }
                        else if (result == -5)//Old User Account
                        {
                            // Code -5. The general error text is hidden and the separate
                            // old-account message is shown.
                            this.LoginErrorText.Text = "";
                            this.LoginErrorText.Visibility = Visibility.Collapsed;
                            this.OldUserLoginText.Visibility = Visibility.Visible;

                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Old User Account");
                        }
                        else if (result == -6)//Trusted device
                        {
                            // Code -6. Shows the trusted-device grid on top of the login view. No
                            // host list is loaded.
                            this.Trustedwindow_Grid.Visibility = Visibility.Visible;

                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Trusted device info");
                        }
                        else if (App.HasPasswordChanged)
                        {
                            //On password change handling
                            InitHostTree();
                            // Reached when HasPasswordChanged is set and the code matched none of
                            // the branches above. InitHostTree shows the password-changed grid,
                            // because the flag is true.
                            this.LogoutMenu.Visibility = Visibility.Visible;

                            GeneralRefreshForXaml();
                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Invalid Email or password - Auto login - password changed");
                        }
                        else
                        {
                            // On invalid credentials, a visible Configure Now panel is swapped for
                            // Sign Up before the error text is shown.
                            if (this.ConfigureNowGrid.Visibility == Visibility.Visible)
                            {
                                this.ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                this.SignUpNowGrid.Visibility = Visibility.Visible;
                            }
                            this.LoginErrorText.Text = "Invalid email address or password";
                            this.LoginErrorText.Visibility = Visibility.Visible;

                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Invalid Email or password");
                        }
                    }
                    catch (Exception loginException)
                    {
                        // Any exception from the login request, the host-list request or the UI
                        // updates is treated as the server being unreachable. The app then tries
                        // to go on using only cached ini data.
                        Mouse.OverrideCursor = null;
                        //Unable to connect to server, Probable reason - Internet off
                        RPCSuiteLog.WriteLogFile("RPCSuite : Login : Failed : Simulating Login due to: " + loginException.ToString());
                        // SimulateLoggedIn can also throw, for example if its own host-list
                        // request fails. In that case the catch below resets the login state and
                        // shows a connection error instead.
                        try
                        {
                            SimulateLoggedIn();
                            return;
                        }
                        catch (Exception ex)
                        {

                            // Clears the saved login flag and both input fields, so the next try
                            // starts from an empty login form.
                            ini.Write("Login", "false", "DesktopIconClick");

                            password.Password = "";
                            username.Text = "";
                            username.Focus();
                            // This wait cursor lasts only until the finally block, which clears
                            // the override before the method returns.
                            Mouse.OverrideCursor = Cursors.Wait;
                            GeneralRefreshForXaml();
                            string message = "RPCSuite : Login : Failed : Exception {0}";
                            message = string.Format(message, ex.ToString());
                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + message);
                            LoginErrorText.Visibility = Visibility.Visible;
                            LoginErrorText.Text = "Unable to connect to CalvaBex server. Try again.";
                            return;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown outside the inner try, such as from the RPCViewer
                // constructor or the label updates. These are only logged, and the user sees no
                // message.
                RPCSuiteLog.WriteLogFile("ERROR in Start Login : " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the username suggestion list
                // and the cursor override never stay on after a login attempt.
                this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = null;
            }
            // Reached only when no return ran, so the Arrow cursor is set only after a complete
            // pass.
            Mouse.OverrideCursor = Cursors.Arrow;

        }
        /// <summary>
        /// Repeats the success steps of StartLogin without any login request, using ini-cached role
        /// and service values. It still calls GetHostList, and any exception from it goes back to
        /// StartLogin's catch. Unlike the normal path it does not show the display-driver controls,
        /// show toasts or save XML, and it shows the internet-issue message.
        /// </summary>
        private void SimulateLoggedIn()
        {
            ServerCommunicator serverCommunicator = new ServerCommunicator(this);

            // Marks the desktop-icon login as done and saves the username, just as a real success
            // does. That way a desktop-icon start repeats this offline login on the next launch.
            ini.Write("Login", "true", "DesktopIconClick");
            this.ViewerLoggedIn = true;
            ini.Write("Username", this.username.Text, "DesktopIconClick");
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                    {
                        Thread autoEnableThread = new Thread(AutoLoginEnableAuthentication);
                        autoEnableThread.SetApartmentState(ApartmentState.STA);
                        autoEnableThread.Start();
                    }
                }
            }
            Username = this.username.Text.Trim();
            #region Account Type

            // The role checks run in a fixed order, and each match clears the other three flags.
            // So the last match wins, in the order SuperAdmin, SubAdmin, SubUser, User. For
            // example, if both User and SubAdmin are "1", the result is SubAdmin. If no key is
            // "1", the App flags keep the values they already held.
            if (ini.Read("User", username.Text.Trim()) == "1")
            {
                App.IsUser = true;

                App.IsSubUser = false;
                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;

                RPCSuiteLog.WriteLogFile("Simulated login - user");
            }
            if (ini.Read("SubUser", username.Text.Trim()) == "1")
            {
                App.IsSubUser = true;
                App.IsUser = false;

                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("Simulated login - Sub user");
            }
            if (ini.Read("SubAdmin", username.Text.Trim()) == "1")
            {
                App.IsSubAdmin = true;
                App.IsUser = false;

                App.IsSubUser = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Sub admin");
            }
            if (ini.Read("SuperAdmin", username.Text.Trim()) == "1")
            {
                App.IsSuperAdmin = true;
                App.IsUser = false;

                App.IsSubUser = false;
                App.IsSubAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Super admin");
            }

            #endregion

            #region Set Tab

            // Sets the same default list value as the online path. A failed write is only logged.
            try
            {
                ini.Write("List", "0", "General Settings");
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
            }

            // Same rule as the online path for Configure Now and Sign Up. The Windows 10
            // display-driver controls are not changed here.
            if (App.IsUser || App.IsSuperAdmin)
            {
                this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Visible;
                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                this.ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Filled by PopulateAndDisplayHostList, just as in StartLogin. It is not read again in
            // this method.
            Dictionary<string, string> nameAndStatusChangeListDict = new Dictionary<string, string>();

            string hostListStatus = "";
            string hostList = "";
            string hostDetails = "";
            string viewerAccessToken = ini.Read("ViewerAT", "AT");
            // Still needs the server. If this request throws, the simulated login stops here,
            // before any thread or UI change below.
            serverCommunicator.GetHostList(viewerAccessToken, username.Text, password.Password, ref hostListStatus, ref hostList, ref hostDetails);

            bool dataPopulated = false;
            m_rpcViewer.PopulateAndDisplayHostList(hostList, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, hostDetails,ref dataPopulated, ref nameAndStatusChangeListDict, ref bSelfCompterOnline);


            #endregion

            //Start websocket recv thread
            if (!(ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                || ini.Read("ServiceStarted", "General Settings").Trim() != "1")
            {
                // Uses the same abort-then-restart pattern, and the same rule that listeners start
                // only when the local service is not both configured and started, as the online
                // path.
                if (SuiteWebsocketForRefreshThread != null)
                    if (SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();


                SuiteWebsocketForRefreshThread = new Thread(StartNewWebsockAutoRefresh);
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();

                if (AccessTokenCheckThread != null)
                    if (AccessTokenCheckThread.IsAlive)
                        AccessTokenCheckThread.Abort();

                AccessTokenCheckThread = new Thread(CheckIfATValidThread);
                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                AccessTokenCheckThread.Start();

                if (SuitePingThread != null)
                    if (SuitePingThread.IsAlive)
                        SuitePingThread.Abort();

                SuitePingThread = new Thread(StartPingForProxies);
                SuitePingThread.SetApartmentState(ApartmentState.STA);
                SuitePingThread.Start();

                if (RemoveHostReceiveEventthread != null)
                    if (RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();

                RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostReceiveEventthread.Start();


                // Only a super admin gets the personal-key change listener here, using the role
                // chosen from the cached ini flags above.
                if (App.IsSuperAdmin == true)
                {
                    if (ChangePersonalKeyEventThread != null)
                        if (ChangePersonalKeyEventThread.IsAlive)
                            ChangePersonalKeyEventThread.Abort();

                    ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                    ChangePersonalKeyEventThread.Start();
                }
                if (EndSessionReceiveEventthread != null)
                    if (EndSessionReceiveEventthread.IsAlive)
                        EndSessionReceiveEventthread.Abort();

                EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                EndSessionReceiveEventthread.Start();

                if (RenameReceiveEventthread != null)
                    if (RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();

                RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RenameReceiveEventthread.Start();

                if (SendMessageToHostEventthread != null)
                    if (SendMessageToHostEventthread.IsAlive)
                        SendMessageToHostEventthread.Abort();

                SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                SendMessageToHostEventthread.Start();
            }


            // Saves the credentials and switches to the host-list grid, just as after a real
            // login.
            RefreshIcon.Visibility = Visibility.Collapsed;
            m_viewerUsername = username.Text;
            m_viewerPassword = password.Password;

            
            InitHostTree();
            this.HostListView.ItemsSource = this.CompleteHostList;
            this.HostListView.Items.Refresh();
            this.SelectedListName.Text = "Always-ON Remote Access";

            CompleteListCheck();

            // Uses the same tray-icon rules as StartLogin. Only a configured and started service
            // shows IN_SESSION or LOGGED_IN.
            if (notifyIcon != null)
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        this.HostListView.Margin = new Thickness(0, 0, 0, 0);
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.IN_SESSION);
                        }
                        else
                        {
                            notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.LOGGED_IN);
                        }
                    }
                    else
                    {
                        notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.ERROR);
                    }
                }
                else
                {
                    notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.ERROR);
                }
            }

            this.LoggedInLabel.Visibility = Visibility.Visible;
            this.LoginLabel.Visibility = Visibility.Collapsed;
            this.UsernameIntellisense.Visibility = Visibility.Collapsed;
            this.LogoutMenu.Visibility = Visibility.Visible;
            // The internet-issue message shows the user that the list came from a simulated login,
            // and the computer-removed message is hidden.
            this.InternetIssueMessage.Visibility = Visibility.Visible;
            this.ComputerRemovedMessage.Visibility = Visibility.Collapsed;

            // A 70-unit bottom margin is added only when the list's Height is exactly 430. Any
            // other height keeps its current margin.
            if (HostListView.Height == 430)
                HostListView.Margin = new Thickness(0, 0, 0, 70);

            RPCSuiteLog.WriteLogFile("RPCSuite: Login: Success: No Internet");

        }


        /// <summary>
        /// Empties the collections in place instead of replacing them, because the same instances
        /// are bound to the view and passed by ref to the list-filling calls.
        /// </summary>
        private void ClearHostsInTree()
        {

            this.CompleteHostList.Clear();
            this.OnlineList.Clear();
            this.OfflineList.Clear();
            this.InsessionList.Clear();

        }
        public bool IsEmailAddress(string providedText)
        {
            string regex = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
            return Regex.IsMatch(providedText, regex);
        }


        // Hides login fields and shows the host list or the password changed view
        private void InitHostTree()
        {
            // The login grid is always hidden. HasPasswordChanged decides whether the host list or
            // the password-changed grid is shown, and exactly one of the two is visible.
            this.LoginGrid.Visibility = Visibility.Collapsed;
            if (!App.HasPasswordChanged)
            {
                this.LoggedInGrid.Visibility = Visibility.Visible;
                this.PasswordChangedGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.LoggedInGrid.Visibility = Visibility.Collapsed;
                this.PasswordChangedGrid.Visibility = Visibility.Visible;
            }
            // Disables the login button on both paths. Nothing in these methods turns it back on.
            this.LoginButton.IsEnabled = false;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text as Base64 without line breaks. For example "abc"
        /// becomes "YWJj". DecryptPasswords reverses it exactly. A null plainPwd makes GetBytes
        /// throw.
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] toEncryptedArray = UTF8Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(toEncryptedArray, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Reverses EncryptPasswords. Input that is not valid Base64 makes FromBase64String throw
        /// FormatException, which goes to the caller.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] toDecryptedArray = System.Convert.FromBase64String(encPwd);
            decPwd = UTF8Encoding.UTF8.GetString(toDecryptedArray);
        }


        /// <summary>
        /// Sends the selected row to ConnectToHost and returns its result. It returns false with no
        /// dialog when the viewer has not been created yet.
        /// </summary>
        private bool ConnectToSelectedHost(HostListData selectedItem)
        {
            if (selectedItem != null)
            {
                if (m_rpcViewer != null)
                {
                    RPCSuiteLog.WriteLogFile("selectedItem.HostIPAddress " + selectedItem.HostIPAddress);
                    // HostOSVer keeps the text before the first dot of HostOSDetail, so
                    // "10.0.19045" gives "10". WinOrMac copies MachineOS. Both fields are set
                    // before ConnectToHost is called.
                    HostOSVer = selectedItem.HostOSDetail.Split('.')[0];
                    WinOrMac = selectedItem.MachineOS;
                    // Passes the row's connection data with false as the fourth argument.
                    // HostOSDetail is passed in full, next to the shortened HostOSVer field.
                    return ConnectToHost(selectedItem.MachineName, selectedItem.HostKey, selectedItem.HostIPAddress, false,
                        selectedItem.SupportsIntegratedSound, selectedItem.HostVersion, selectedItem.MachineID, selectedItem.UserTopic,
                        selectedItem.HostOSDetail);

                }
                else
                {
                    return false;
                }
            }
            else
            {
                // With no selection, the window's controls are disabled before the message dialog
                // is called and enabled again after it returns, and the method returns false.
                DisableEnableControl(false);
                this.RPCMessageBox.ShowHandlerDialog("Please select a computer to connect.", 1, "");
                DisableEnableControl(true);
                return false;
            }

        }



        #endregion


    }
}
