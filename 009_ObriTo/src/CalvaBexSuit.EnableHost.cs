/*
 * Turns this machine into a host for the signed-in account, and also holds the settings and rename
 * dialogs around that step. The click handler and the super-admin auto path both check credentials
 * first. TryEnablingHost then gets an access token, either from a stored-token check or from a
 * device registration posted through HttpWebResponseHandler. It asks the server communicator
 * whether the host can be enabled and turns the numeric answer into UI text, INI writes and the
 * global Program.g_uAccessStatus, which decides the UI work after UpdateHostStatus. On success it
 * stops listener threads, stores the user data, signals a named global event and starts the
 * monitor threads; the Update methods copy preference controls into INI sections.
 */
using ObriTo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.Windows.Markup;

using RootObject = ObriTo.Login2FAuthentication.RootObject;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for CalvaBexSuit.xaml
    /// </summary>
    public partial class CalvaBexSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Reads and writes WPF controls directly and sleeps for 500 ms, and for 2 s more on
        /// success, so it blocks the calling UI thread. It returns nothing: its outcome is
        /// Program.g_uAccessStatus, the error text blocks and the INI values it writes.
        /// </summary>
        public void TryEnablingHost()
        {
            ServerCommunicator m_ServCommunicator = new ServerCommunicator(this);
            // This instance reads RPCSettings.ini, while most later reads and writes go through
            // the class field ini instead.
            IniFile iniload = new IniFile("RPCSettings.ini");
            string accessToken = string.Empty;
            accessToken = "";

            string userName = string.Empty;
            // Only "true", in any case and with spaces trimmed, takes the stored-token path. Every
            // other value, including an empty one, takes the device-registration POST path.
            string dcLogin = iniload.Read("Login", "DesktopIconClick");
            {
                userName = iniload.Read("Username", "DesktopIconClick");
            }
            // Both token paths and the later MaxHostCount lookup depend on the username, so
            // without one the method leaves before touching the UI or the status.
            if (string.IsNullOrEmpty(userName))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return;
            }
            if (dcLogin.ToLower().Trim() == "true")
            {
                // CheckIfATValid fills accessToken by reference. On false the method returns with
                // g_uAccessStatus untouched, so UpdateHostStatus and the status branches at the
                // end never run.
                if (!m_ServCommunicator.CheckIfATValid(ref accessToken))
                {
                    RPCSuiteLog.WriteLogFile("TryEnablingHost RPCSuite : Invalidate token, Return to main UI");
                    accessToken = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }
            }
            else
            {
                string error = string.Empty;

                // Builds the POST body for the "REGISTER" action from MACID and the host
                // credentials. The empty error string is passed by value, so nothing comes back
                // through it.
                string sDeviceId = m_ServCommunicator.GetAESGCMEncryption(MACID, hostUserName, hostPassword, error, "REGISTER", 0, "");
                string sPostUrl = m_ServCommunicator.Authentication2FA_Post;
                string sHttpWebErrorResponse = string.Empty, sHttpWebSuccessResponse = string.Empty;

                // The handler fills both ref strings. On "NO INTERNET" it has already set
                // CRAErrorText, so returning here leaves that message on screen.
                HttpWebResponseHandler(sDeviceId, sPostUrl, ref sHttpWebErrorResponse, ref sHttpWebSuccessResponse);
                if (sHttpWebErrorResponse == "NO INTERNET")
                {
                    return;
                }
                JavaScriptSerializer JSSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                System.Collections.ICollection reply = JSSerializer.DeserializeObject(sHttpWebSuccessResponse) as System.Collections.ICollection;
                string message = string.Empty;
                object value = new object();

                // The handler sets "0" only when the reply had status OK and its nested message
                // carried an "error" of 0; the success string then holds that nested JSON, which
                // is re-parsed here for access_token. For example, a nested message of
                // {"error":0,"access_token":"abc"} gives accessToken "abc". An empty value, as
                // left after a WebException, counts as failure.
                if (sHttpWebErrorResponse == "0")
                {
                    if (((Dictionary<string, object>)reply).TryGetValue("access_token", out value))
                    {
                        accessToken = value.ToString();
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("AUTHENTICATION FAILED. authResult : " + sHttpWebSuccessResponse);
                    accessToken = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }
            }

            if (m_ServCommunicator != null)
            {
                string oldHostName = "";
                string message = "";

                try
                {
                    int nResult = -1;
                    // A count below 1 is treated as not loaded and is read from MaxHostCount in
                    // the user's section. int.Parse throws on non-numeric text, and the outer
                    // catch turns that into the generic failure message.
                    if (Program.g_allowedHosts < 1)
                    {
                        string sPTAllowdHostsVal = this.ini.Read("MaxHostCount", userName);
                        if (!string.IsNullOrEmpty(sPTAllowdHostsVal))
                        {
                            Program.g_allowedHosts = int.Parse(sPTAllowdHostsVal);
                        }
                    }
                    // Codes handled below: 1 enable, 2 name in use, 3 host limit, 4 account needs
                    // an older client, 5 invalid name, 6 log out, and anything else is a failure.
                    // m_isNewUser is updated by reference and later passed to StoreUserData.
                    nResult = m_ServCommunicator.CheckIfThisHostCanBeEnabled(MACID, accessToken, userName, App.m_LoginPassword, this.hostHostDesc.Text, ref oldHostName, ref message, ref this.m_isNewUser);

                    // A paid plan, taken from the INI PlanType or App.UserPlantype, turns code 3
                    // into 1 so enabling continues. A free or unrecognised plan keeps 3 and
                    // reaches the limit branch. The max-hosts log line is written in every case.
                    if (nResult == 3)
                    {
                        string planType = this.ini.Read("PlanType", "General Settings");
                        if (planType == "Free User" || App.UserPlantype == "Free User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            nResult = 3;

                        }
                        else if (planType == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                            nResult = 1;
                        }
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    if (nResult == 1)
                    {
                        try
                        {
                            // The display driver button and label show only on Windows 10. The
                            // button reads "Uninstall..." when InstallDisplayDriver is "1" and
                            // "Install..." otherwise. Exceptions here are only logged and do not
                            // stop the enable.
                            if (IsWindows10())
                            {
                                InstallDisplayDriver.Visibility = Visibility.Visible;
                                this.DriverLabel.Visibility = Visibility.Visible;
                                if (this.ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = "Uninstall...";
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = "Install...";
                                }
                            }
                            else
                            {
                                InstallDisplayDriver.Visibility = Visibility.Hidden;
                                this.DriverLabel.Visibility = Visibility.Hidden;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryEnablingHost [" + ex.ToString() + "]");
                        }

                        // newHostPT is the username key in section "AT", and hostPT is HostPT in
                        // the user's section. When they differ and the new one is non-empty,
                        // HostPT is overwritten so both hold the same value afterwards.
                        string newHostPT = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT").Trim();
                        string hostPT = ini.Read("HostPT", ini.Read("Username", "DesktopIconClick")).Trim();
                        string hostUserName = ini.Read("Username", "DesktopIconClick").Trim();

                        if (!string.IsNullOrEmpty(hostUserName))
                        {
                            if (hostPT != newHostPT)
                            {
                                if (!string.IsNullOrEmpty(newHostPT))
                                {
                                    ini.Write("HostPT", newHostPT, hostUserName);
                                    RPCSuiteLog.WriteLogFile("HostPT changed from " + hostPT + " to " + newHostPT);
                                }
                            }
                        }

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");
                        // Each running listener thread is aborted and the host-list socket is
                        // closed before the new host data is stored and the service is signalled.
                        // Abort raises ThreadAbortException inside each target thread.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                        {
                            SuitePingThread.Abort();
                        }
                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();
                        }
                        if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                        {
                            SendMessageToHostEventthread.Abort();
                        }
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            // The field is cleared whether or not the socket was still connected.
                            webSockForHostList = null;
                        }

                        string sWolMid = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
                        // The HOST_DETAILS_UPDATE JSON is built by string concatenation and only
                        // stored under "WOL Updated" in the user's section; it is not sent from
                        // here.
                        string message1 = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + sWolMid + "\"}}";
                        ini.Write("WOL Updated", message1, ini.Read("Username", "DesktopIconClick"));

                        Thread.Sleep(500);
                        RPCRegitryAPIs m_Reg = new RPCRegitryAPIs();
                        // Stores the host description both trimmed and untrimmed, along with the
                        // host key, the server message and the new-user flag.
                        m_Reg.StoreUserData(Username, string.Empty, hostHostDesc.Text.Trim(), hostHostKey.Password, message, true, m_isNewUser, hostHostDesc.Text, false, false, "");
                        // Any InSession value other than "1", including a missing one, is
                        // normalised to "0".
                        if (!(ini.Read("InSession", "General Settings") == "1"))
                        {
                            ini.Write("InSession", "0", "General Settings");
                        }
                        // Setting SUCCESS here is what selects the success block after
                        // UpdateHostStatus further down.
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                        iniload.Write("ScriptHostDesc", hostHostDesc.Text, "RegSettings");
                        // Writes ServiceStarted=1 and then sets the global start event.
                        StartCalvaBexService();
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                    }
                    else if (nResult == 2)
                    {
                        // Codes 2 and 5 return before UpdateHostStatus, so the status and the
                        // status-driven UI stay as they were.
                        CRAErrorText.Text = "Computer name already exists. Try a different name.";
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return;
                    }
                    else if (nResult == 3)
                    {
                        // There is no return here, so code 3 continues to UpdateHostStatus and the
                        // UPGRADE branch, which only logs.
                        CRAErrorText2.Text = "You have exceeded the maximum number of computers allowed for your subscription!";
                        CRAErrorText.Text = "";
                        UpgradeAccountBtn.Visibility = Visibility.Visible;
                        Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    else if (nResult == 4)
                    {
                        // There is no return here either, so code 4 reaches UpdateHostStatus with
                        // g_uAccessStatus still holding its earlier value.
                        CRAErrorText.Text = "Please download an older version of CalvaBex for using this account.";
                    }
                    else if (nResult == 5)
                    {
                        CRAErrorText.Text = "Invalid Computer Name. Allowed special characters are '_' and '-'.";
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return;
                    }
                    else if (nResult == 6)
                    {
                        // The logout runs on a new thread, and this method returns at once without
                        // waiting for it.
                        ThreadStart m_logoutThreadRef = new ThreadStart(HandleLogOut);
                        Thread LogoutThread = new Thread(m_logoutThreadRef);
                        LogoutThread.Start();
                        return;
                    }
                    else
                    {
                        CRAErrorText.Text = "Failed to configure your computer. Try again.";
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + nResult.ToString());
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any throw from the host lookup, the parse or the storage steps ends the
                    // method here without changing the status.
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + ex.ToString() + " )");
                    return;
                }
            }
            else
            {
                Program.g_uAccessStatus = Program.UACCESS_ERROR;
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }

            // Reached after codes 1, 3 and 4. The block that runs next is chosen by the global
            // status, not by nResult.
            UpdateHostStatus();
            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                EnableInstantAccess = false;
                m_isUAccessSetup = true;
                SetupUAccessContent = Properties.Resources.ID18;
                StatusMessageText.Text = ObriTo.Properties.Resources.ID19;
                StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon((int)CalvaBex_Suite.RPC_STATE.LOGGED_IN);
                }
                // Any running monitor thread is aborted before a new one is created, so only one
                // of each kind runs at a time. Both are started as STA threads.
                if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
                {
                    m_accMonitorThread.Abort();
                }

                if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
                {
                    m_credentialMonitorThread.Abort();
                }

                m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);

                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    System.Threading.Thread.Sleep(10);
                }

                if (m_uninstallThread != null && m_uninstallThread.IsAlive)
                {
                    m_uninstallThread.Abort();
                }

                m_uninstallThread = new Thread(WaitForUnInstallEvent);
                if (m_uninstallThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" WaitForUnInstallEvent Thread - Started (E).");
                    m_uninstallThread.SetApartmentState(ApartmentState.STA);
                    m_uninstallThread.Start();
                    System.Threading.Thread.Sleep(10);
                }
                // Blocks the caller for 2 s before the UI is rebuilt.
                System.Threading.Thread.Sleep(2000);
                GeneralRefreshForXaml();
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
            {
                DisableEnableControl(false);
                this.RPCMessageBox.ShowHandlerDialog("Invalid credentials, please try later.",1,"");
                DisableEnableControl(true);
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
            {
                ViewerUnableToConnect.Text = "Unable to connect to CalvaBex server. Try again.";
                ViewerUnableToConnect.Visibility = Visibility.Visible;
                if (timerViewerClose == null)
                {
                    timerViewerClose = new DispatcherTimer();
                }
                // Each time this error appears, the one shared timer gets its 7000 ms interval set
                // again and is re-enabled.
                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                timerViewerClose.IsEnabled = true;
                // The one timer keeps one Timer_TickViewerClose however often this error comes.
                timerViewerClose.Tick -= Timer_TickViewerClose;
                timerViewerClose.Tick += Timer_TickViewerClose;
                RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
            {
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
            }
        }

        /// <summary>
        /// Opens two download addresses with the system's default handler and leaves this window
        /// open.
        /// </summary>
        private void OldUserTextBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/downloads/RemoteAccessHost.exe");
            Process.Start("http://www.vendor.example/downloads/RemoteAccessViewer.exe");
        }
        private void SignUpForNewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Opens the sign-up page and then closes this window.
            Process.Start(new ProcessStartInfo("https://www.vendor.example/rpcnew/signup"));
            this.Close();
        }

        /// <summary>
        /// Posts sPostData as a form body to sCGI with a 12 s timeout. "NO INTERNET" is reported
        /// only for a non-OK response that GetResponse returns without throwing. On status OK the
        /// success string becomes the nested message and the error string takes its "error" field.
        /// A WebException is only logged, so both ref strings keep the values the caller passed in.
        /// </summary>
        private void HttpWebResponseHandler(string sPostData, string sCGI, ref string sHttpWebErrorResponse, ref string sHttpWebSuccessResponse)
        {
            JavaScriptSerializer JSSerializer = new JavaScriptSerializer();
            JSSerializer.MaxJsonLength = int.MaxValue;
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sCGI);
                request.Timeout = 12000;
                request.Method = "POST";
                IWebProxy proxy = request.Proxy;

                string ProxyUserName = string.Empty;
                string ProxyPassword = string.Empty;
                // Proxy credentials are applied to the request's default proxy even when both are
                // empty. CheckProxy then gets the request by reference and may change it further.
                GetProxyCredentials(ref ProxyUserName, ref ProxyPassword);

                RPCSuiteLog.WriteLogFile("Proxy : TryEnablingHost serverComm : UserName = " + ProxyUserName);

                proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
                request.Proxy = proxy;
                ServerCommunicator serverComm = new ServerCommunicator();
                serverComm.CheckProxy(ref request);

                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                // ASCII encoding turns any non-ASCII character into '?'. ContentLength is taken
                // from the byte count, not the string length.
                byte[] data = encoding.GetBytes(sPostData);

                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.UserAgent = serverComm.AGENT + App.Version;

                // The request stream has to be written and closed before GetResponse can send the
                // request.
                System.IO.Stream newStream = request.GetRequestStream();
                newStream.Write(data, 0, data.Length);
                newStream.Close();

                HttpWebResponse HttpWResp = (HttpWebResponse)request.GetResponse();

                if ((HttpWResp == null) || (HttpWResp.StatusCode != HttpStatusCode.OK))
                {
                    RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler : NO INTERNET");
                    sHttpWebErrorResponse = "NO INTERNET";
                    // Sets UI text from inside the handler, so it must run on the dispatcher
                    // thread.
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }
                System.IO.StreamReader sr = new System.IO.StreamReader(HttpWResp.GetResponseStream());
                sHttpWebSuccessResponse = sr.ReadToEnd();

                System.Collections.ICollection reply = JSSerializer.DeserializeObject(sHttpWebSuccessResponse) as System.Collections.ICollection;
                object value = new object();
                string status = string.Empty;


                // Expects a top-level object with "status". Only "OK" makes the handler read
                // "message", which is itself a JSON string and is parsed a second time to find
                // "error".
                if (((Dictionary<string, object>)reply).TryGetValue("status", out value))
                {
                    status = value.ToString();
                }

                if (status == "OK")
                {
                    if (((Dictionary<string, object>)reply).TryGetValue("message", out value))
                    {
                        sHttpWebSuccessResponse = value.ToString();
                    }

                    if (!string.IsNullOrEmpty(sHttpWebSuccessResponse))
                    {
                        reply = JSSerializer.DeserializeObject(sHttpWebSuccessResponse) as System.Collections.ICollection;
                        if (((Dictionary<string, object>)reply).TryGetValue("error", out value))
                        {
                            sHttpWebErrorResponse = value.ToString();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                try
                {
                    // Reads the error body for its status and the first error description. When
                    // ex.Response is null, as on a timeout, the resulting exception lands in the
                    // outer catch and is logged.
                    using (Stream data1 = (ex.Response).GetResponseStream())
                    using (var reader = new StreamReader(data1))
                    {
                        string status = string.Empty;
                        string errorDesc = string.Empty;

                        try
                        {
                            string text = reader.ReadToEnd();
                            System.Collections.ICollection errorReply = JSSerializer.DeserializeObject(text) as System.Collections.ICollection;
                            object value1 = new object();
                            if (((Dictionary<string, object>)errorReply).TryGetValue("status", out value1))
                            {
                                status = value1.ToString();
                                RootObject rootObjects1 = JSSerializer.Deserialize<RootObject>(text);
                                var s = rootObjects1.errors.FirstOrDefault();
                                errorDesc = s?.description;
                            }
                        }
                        catch (Exception exp)
                        {
                            RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(Suite) " + exp);
                        }

                        // Only FORBIDDEN and BAD_REQUEST log the server's description; every other
                        // status logs "Unknown".
                        switch (status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errorDesc);
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errorDesc);
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : Unknown");
                                break;
                        }
                    }
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("2FA : Exception RPCSuite HttpWebResponseHandler : " + ex1);
                }
            }
        }

        private void enableRemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            KeyDescription.Visibility = Visibility.Collapsed;
            this.EnableRemoteAccess();
        }

        /// <summary>
        /// IgnoreAutoRefresh stays set for the whole attempt. Every exception is caught, so the
        /// reset after the finally is always reached, and the wait cursor is restored even when the
        /// enable throws.
        /// </summary>
        private void EnableRemoteAccess()
        {
            IgnoreAutoRefresh = true;
            Mouse.OverrideCursor = Cursors.Wait;
            this.CRAErrorText.Text = "";
            this.CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Collapsed;
            try
            {
                if (ValidateUserCredentials() == true)
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");
                    TryEnablingHost();
                }
            }
            catch (Exception ex)
            {
                this.CRAErrorText.Text = "Unable to connect to CalvaBex server. Try again.";
                RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            IgnoreAutoRefresh = false;
        }

        /// <summary>
        /// Runs only for a super admin. It loops through credential check, enable and rename until
        /// one of these happens: success, a failure not marked as a name problem, five counted
        /// failures, a cancelled rename, or an exception. For example, four failed validations
        /// followed by a fifth leave nErrCnt at 5, and the loop stops without a fifth rename
        /// prompt.
        /// </summary>
        private void AutoEnableRemoteAccess()
        {
            if (!App.IsSuperAdmin)
            {
                return;
            }
            IgnoreAutoRefresh = true;
            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            this.UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;

            int nErrCnt = 0;
            while (true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string changedhostname = string.Empty;
                bool hostnamechanged = false;
                try
                {
                    if (AutoValidateUserCredentials(ref hostnamechanged, ref changedhostname) == true)
                    {
                        RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");
                        hostnamechanged = false;
                        if (TryAutoEnablingHost(ref hostnamechanged))
                        {
                            break;
                        }
                        else
                        {
                            // Another round happens only when TryAutoEnablingHost marks the
                            // failure as a name problem by setting hostnamechanged.
                            if (hostnamechanged == false)
                                break;

                            Mouse.OverrideCursor = Cursors.Arrow;
                            nErrCnt++;

                            if (nErrCnt >= 5)
                                break;

                            string error = "";
                            // The dialog result replaces the host description, and an empty string
                            // comes back when the rename failed. "cancel" stops the retries.
                            hostHostDesc.Text = this.RenameThisComputer(hostHostDesc.Text, ref error);
                            if (error == "cancel")
                                break;
                        }
                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        nErrCnt++;
                        if (nErrCnt < 5)
                        {
                            string error = "";
                            hostHostDesc.Text = this.RenameThisComputer(hostHostDesc.Text, ref error);
                            if (error == "cancel")
                                break;
                        }
                        else
                            break;
                    }
                }
                catch (Exception ex)
                {
                    CRAErrorText.Text = "Unable to connect to CalvaBex server. Try again.";
                    RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
                    break;
                }
                finally
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            IgnoreAutoRefresh = false;
        }

        private void StartChat(object sender, EventArgs args)
        {
            // Creates the named global auto-reset event, or opens it when it already exists, then
            // sets it once to signal whichever waits on it. The handle is closed right after.
            IntPtr hChatEvent = CreateEvent(_Attributes, false, false, "Global\\RPCChatOpenFromHost");
            if (hChatEvent != IntPtr.Zero)
            {
                SetEvent(hChatEvent);
            }
            CloseHandle(hChatEvent);
        }

        /// <summary>
        /// With no rename window open, shows the modal rename dialog and returns the new name. The
        /// dialog's message goes into message, and "failed" shows an error box and returns empty.
        /// When a rename window already exists, it is only brought forward and an empty string is
        /// returned without waiting. RenameComputer is cleared after each modal use.
        /// </summary>
        private string RenameThisComputer(string oldName, ref string message)
        {
            string result = string.Empty;

            if (RenameComputer == null)
            {
                string error = string.Empty;
                System.Windows.Window parent = null;

                try
                {
                    // parent is always null here, so the catch retries with the same arguments.
                    result = ChangeComputerName(parent, oldName, string.Empty, ref error);
                }
                catch (Exception)
                {
                    result = ChangeComputerName(null, oldName, string.Empty, ref error);
                }

                message = error;
                if (!string.IsNullOrEmpty(result.Trim()) && result == "failed")
                {
                    DisableEnableControl(false);
                    this.RPCMessageBox.ShowHandlerDialog("Unable to Rename, please try later",1,"");
                    DisableEnableControl(true);
                    RenameComputer = null;
                    return string.Empty;
                }
                RenameComputer = null;
                return result;
            }
            RenameComputer.Visibility = Visibility.Visible;
            if (RenameComputer.WindowState == WindowState.Minimized)
            {
                RenameComputer.WindowState = WindowState.Normal;
            }

            if (RenameComputer.IsVisible)
            {
                RenameComputer.Activate();
            }
            else
            {
                RenameComputer.Show();
            }

            return result;
        }

        /// <summary>
        /// Despite their names, error is the text shown inside the dialog and result receives the
        /// dialog's message. Returns computerName on "success", "failed" on "failed" and empty
        /// otherwise. ShowDialog blocks until the dialog closes, and during that time a given
        /// parent is dimmed to 0.7 opacity and ignores hit testing.
        /// </summary>
        public string ChangeComputerName(Window parent, string lastComputerName, string error, ref string result)
        {
            string sHostName = string.Empty;
            RenameComputer = new HostDescForAutoEnable(lastComputerName, error);

            RenameComputer.ShowInTaskbar = false;
            if (parent == null)
            {
                // Without an owner the dialog is centred on screen and shown in the taskbar.
                RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                RenameComputer.ShowInTaskbar = true;
            }
            else
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    // A minimised owner still owns the dialog, but the dialog is centred on the
                    // screen rather than on the owner.
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    RenameComputer.Owner = parent;
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    RenameComputer.Owner = parent;
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
            }

            RenameComputer.ShowDialog();
            result = RenameComputer.message;
            if (result == "success")
            {
                sHostName = RenameComputer.computerName;
            }
            else if (result == "failed")
            {
                sHostName = "failed";
            }

            // Restores the owner only after the modal dialog has closed.
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }

            return sHostName;
        }

        public void SetEventForDisable()
        {
            // The same manual-reset global event as the service start, set without the INI write.
            // The wait with a 0 timeout only polls and does not block.
            _Handle = CreateEvent(_Attributes, true, false, "Global\\CalvaBexStartEvent1");
            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);
            }
            WaitForSingleObject(_Handle, 0);
            CloseHandle(_Handle);
        }

        public void StartCalvaBexService()
        {
            // ServiceStarted is written before the event is set, so anything reacting to the event
            // can already read it.
            ini.Write("ServiceStarted", "1", "General Settings");

            _Handle = CreateEvent(_Attributes, true, false, "Global\\CalvaBexStartEvent1");

            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);
            }
            WaitForSingleObject(_Handle, 0);
            CloseHandle(_Handle);
        }

        private void Image_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Compares the window's own Cursor, not Mouse.OverrideCursor, before switching to the
            // hand cursor.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            BackFromConfigure.Source = new
            BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));
        }

        private void Image_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            BackFromConfigure.Source = new
            BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        private void BackFromConfigure_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GeneralRefreshForXaml();
        }

        /// <summary>
        /// IsTextNumeric returns true when the text contains any non-digit, and setting Handled
        /// rejects that input. For example, "7" gives false and is accepted, while "7a" gives true
        /// and is blocked.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextNumeric(e.Text);
        }

        private static bool IsTextNumeric(string str)
        {
            Regex numex = new Regex("[^0-9]");
            return numex.IsMatch(str);
        }

        private void UpdateInactivityTimeout()
        {
            try
            {
                // An empty value or one below 1 is replaced by "30" before saving; for example,
                // "0" is saved as 30. Non-numeric text throws FormatException, which is swallowed,
                // so nothing is written.
                if ((inactivityTextBox.Text == "") || int.Parse(inactivityTextBox.Text) < 1)
                {
                    inactivityTextBox.Text = "30";
                }
                ini.Write("Inactivity", inactivityTextBox.Text, "General Settings");
            }
            catch (FormatException)
            {

            }
        }

        private void UpdateWallpaperRemoval()
        {
            // A null IsChecked value falls to the else branch and writes "0".
            if (removeWPCheck.IsChecked == true)
            {
                ini.Write("RemoveWallpaper", "1", "General Settings");
            }
            else
            {
                ini.Write("RemoveWallpaper", "0", "General Settings");
            }
        }

        private void UpdateDisableAero()
        {
            if (aeroCheck.IsChecked == true)
            {
                ini.Write("DisableAero", "1", "General Settings");
            }
            else
            {
                ini.Write("DisableAero", "0", "General Settings");
            }
        }

        private void UpdateFontSmoothing()
        {
            if (checkBoxFont.IsChecked == true)
            {
                ini.Write("FontSmothing", "1", "General Settings");
            }
            else
            {
                ini.Write("FontSmothing", "0", "General Settings");
            }
        }

        /// <summary>
        /// IsChecked is nullable, and only true or false write a value, so an indeterminate box
        /// leaves EnableLan as it was. The wallpaper, aero and font methods write "0" for it
        /// instead.
        /// </summary>
        private void UpdateLANEnable()
        {
            if (enableLanCombo.IsChecked == true)
            {
                ini.Write("EnableLan", "1", "Network Settings");
            }
            else
            {
                if (enableLanCombo.IsChecked == false)
                {
                    ini.Write("EnableLan", "0", "Network Settings");
                }
            }
        }

        private void UpdateRememberKey()
        {
            // As with EnableLan, an indeterminate state writes nothing.
            if (RemberHostKey.IsChecked == true)
            {
                ini.Write("RememberKey", "1", "Advanced Settings");
            }
            else
            {
                if (RemberHostKey.IsChecked == false)
                {
                    ini.Write("RememberKey", "0", "Advanced Settings");
                }
            }
        }

        private void UpdateSetCursor()
        {
            if (SetCursor.IsChecked == true)
            {
                ini.Write("CursorIcon", "1", "Advanced Settings");
            }
            else
            {
                if (SetCursor.IsChecked == false)
                {
                    ini.Write("CursorIcon", "0", "Advanced Settings");
                }
            }

        }

        private void UpdateHWAcclr()
        {
            // Below Windows 7 nothing is written. Otherwise the viewer and host keys always get
            // the same value.
            if (App.IsWindows7orAbove)
            {
                if (HWAcclr.IsChecked == true)
                {
                    ini.Write("ViewerHW", "1", "Advanced Settings");
                    ini.Write("HostHW", "1", "Advanced Settings");
                }
                else
                {
                    ini.Write("ViewerHW", "0", "Advanced Settings");
                    ini.Write("HostHW", "0", "Advanced Settings");
                }
            }
        }

        private void UpdateToolBar()
        {

        }

        private void UpdateRDPFlag()
        {
            if (ConnectViaRDP.IsChecked == true)
            {
                ini.Write("ConnectViaRDP", "1", "General Settings");
            }
            else
            {
                ini.Write("ConnectViaRDP", "0", "General Settings");
            }
        }
        private void UpdateAutoUpdate()
        {
            // An indeterminate box leaves AutoUpdate unchanged.
            if (enableAutoUpdate.IsChecked == true)
            {
                ini.Write("AutoUpdate", "1", "Advanced Settings");
            }
            else if (enableAutoUpdate.IsChecked == false)
            {
                ini.Write("AutoUpdate", "0", "Advanced Settings");
            }
        }
        private void UpdateLockOnSessionEnd()
        {
            if (LockOnSessionEnd.IsChecked == true)
            {
                ini.Write("OnCloseLock", "1", "Advanced Settings");
            }
            else
            {
                ini.Write("OnCloseLock", "0", "Advanced Settings");
            }
        }

        /// <summary>
        /// Saves only the inactivity, wallpaper, aero, font smoothing and LAN settings, and forces
        /// CheckUDP to "0" on every save. The other Update methods are not called from here.
        /// </summary>
        private void PreferenceSaveClick()
        {
            UpdateInactivityTimeout();
            UpdateWallpaperRemoval();
            UpdateDisableAero();
            UpdateFontSmoothing();
            UpdateLANEnable();
            ini.Write("CheckUDP", "0", "Advanced Settings");
        }
    }
}
