/*
 * Runs the host-connect flow and handles status messages that arrive through a pipe for one
 * partial window class. ConnectFunction checks a host row's key, stores the row's proxy list in
 * the ini file, switches the row's look and calls ConnectToSelectedHost. GetPipeData stores the
 * host, message and colour in the Pipe_* fields, then branches on the status ID. Depending on the
 * ID it opens or closes toolbars, whiteboard toolbars, health-data windows and monitor popups,
 * queues JSON, or forwards the message to updateCon or UpdateOnlineList. GetPipeDataMessageTo
 * builds a MESSAGE_TO JSON string, writes it to the ini file and sets a named global event so
 * another process can read it. Several dictionaries keyed by host description carry state between
 * these calls, and UI changes are routed through the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using ObriTo.Common;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Win32;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Controls.Primitives;
using System.Reflection;
using static System.Web.HttpUtility;
using System.Runtime;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for CalvaBexSuit.xaml
    /// </summary>
    public partial class CalvaBexSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Connects one host-list row. The steps run in order: clear the old error, get or default
        /// the key, check the key length, show the "Connecting..." look, store the proxies, then
        /// call ConnectToSelectedHost. When the connect succeeds, updatingConnectionStatus stays
        /// set. When it fails, the row goes back to its idle look and the flag is cleared.
        /// Exceptions are only logged.
        /// </summary>
        private void ConnectFunction(HostListData heldItem)
        {
            // The status flag is set before any validation (it holds the list's refresh back) and is
            // cleared again where the connect doesn't start.
            OnlineGridExpanded = false;

            try
            {
                updatingConnectionStatus = true;

                // A key error left over from an earlier attempt is cleared so the row does not
                // show a stale message while connecting.
                if (heldItem.ErrorHostKey.Trim() != "")
                {
                    heldItem.ErrorHostKey = "";
                    heldItem.ShowErrorHostKey = Visibility.Collapsed;
                }

                heldItem.ShowConnectionStatus = Visibility.Collapsed;

                Boolean Cancelled = false;
                // Only users, or rows whose AllowPasswordChange is "1", are asked for a missing
                // key. The cursor switches to Arrow while the dialog is open and back to Wait
                // afterwards. EnterHostKey reports a cancel through the ref flag.
                if (App.IsUser || heldItem.AllowPasswordChange == "1")
                {
                    if (heldItem.HostKey == null || heldItem.HostKey.Trim() == "")
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        heldItem.HostKey = EnterHostKey(heldItem.MachineName, "", ref Cancelled);
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                // On cancel, the method leaves the row's visuals untouched and clears only the
                // status flag.
                if (Cancelled)
                {
                    updatingConnectionStatus = false;
                    return;
                }

                // The fixed default key is used when the key is still blank. It is also used for a
                // non-user row with AllowPasswordChange "0", where it replaces any key the row
                // already had. For example, a key "abc" on such a row becomes "0000".
                if (heldItem.HostKey == null || heldItem.HostKey.Trim() == "" || (!App.IsUser && heldItem.AllowPasswordChange == "0"))
                {
                    heldItem.HostKey = "0000";
                    RPCSuiteLog.WriteLogFile("Setting default key");
                }
                // A valid key has 2 to 15 characters inclusive. "a" and a 16-character key are
                // rejected, while the default "0000" (4 characters) passes. The rejection path
                // sets only the error text and the flag and changes no other visuals.
                if (heldItem.HostKey.Length > 15 || heldItem.HostKey.Length < 2)
                {
                    heldItem.ErrorHostKey = "Incorrect Key";
                    heldItem.ShowErrorHostKey = Visibility.Visible;
                    updatingConnectionStatus = false;
                }
                else
                {
                    // Switches the row to its expanded connecting look: close icon, tinted
                    // background, height 60, a blue "Connecting..." status and the busy animation.
                    heldItem.ArrowIcon = "/Resources/hostlist_closeicon.png";
                    heldItem.ShowArrowIcon = Visibility.Visible;
                    heldItem.CloseViewerButtonEnable = false;
                    heldItem.GridBgColour = "#F0F6FA";
                    heldItem.GridHeight = 60;
                    heldItem.ConnectionStatusColor = Blue;
                    heldItem.ShowConnectionStatus = Visibility.Visible;
                    heldItem.ConnectionStatus = "Connecting...";
                    heldItem.ShowTextBox = Visibility.Collapsed;
                    heldItem.ShowConnectButton = Visibility.Collapsed;
                    heldItem.ShowAnimation = Visibility.Visible;

                    string bestProxy = "", secondProxy = "";
                    // Each comma-separated proxy is written to the machine's ini section as
                    // HostBestProxyN with a 1-based N, followed by a count. For example, "p1,p2"
                    // gives HostBestProxy1=p1, HostBestProxy2=p2 and HostBestProxyCount=2. Entries
                    // are not trimmed on this path.
                    string[] proxyList = heldItem.HostProxyAddress.Split(',');
                    if (proxyList.Length > 0)
                    {
                        try
                        {
                            for (int proxyId = 1; proxyId <= proxyList.Length; proxyId++)
                            {
                                ini.Write("HostBestProxy" + proxyId, proxyList[proxyId - 1], heldItem.MachineName);
                            }
                            ini.Write("HostBestProxyCount", proxyList.Length.ToString(), heldItem.MachineName);
                        }
                        catch (Exception ex)
                        {
                            // If that write throws, only the first two entries are stored,
                            // trimmed, under the HostBestProxy and HostSecondBestProxy keys. The
                            // second key is written blank when only one proxy exists.
                            RPCSuiteLog.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");
                            bestProxy = proxyList[0].Trim();
                            if (proxyList.Length > 1)
                                secondProxy = proxyList[1].Trim();

                            ini.Write("HostBestProxy", bestProxy, heldItem.MachineName);
                            ini.Write("HostSecondBestProxy", secondProxy, heldItem.MachineName);
                        }
                    }

                    // After a successful connect, the connect button is disabled for one second
                    // and then re-enabled. Thread.Sleep blocks whichever thread called this method
                    // for that second.
                    if (ConnectToSelectedHost(heldItem))
                    {
                        heldItem.CloseViewerButtonEnable = true;
                        heldItem.ConnectButtonEnable = false;
                        Thread.Sleep(1000);
                        heldItem.ConnectButtonEnable = true;
                    }
                    else
                    {
                        // After a failed connect, the row returns to its compact idle look (height
                        // 50, white, down arrow, connect button shown), and the flag is cleared so
                        // the list can refresh again.
                        heldItem.ShowAnimation = Visibility.Collapsed;
                        heldItem.CloseViewerButtonEnable = true;
                        heldItem.ArrowIcon = "/Resources/downarrow.png";
                        heldItem.GridBgColour = "#FFFFFF";
                        heldItem.GridHeight = 50;
                        heldItem.ConnectionStatusColor = Blue;
                        heldItem.ShowConnectionStatus = Visibility.Collapsed;
                        heldItem.ConnectionStatus = "";
                        heldItem.ShowTextBox = Visibility.Collapsed;
                        heldItem.ShowConnectButton = Visibility.Visible;
                        heldItem.ShowArrowIcon = Visibility.Collapsed;
                        heldItem.ShowState = Visibility.Visible;
                        updatingConnectionStatus = false;
                    }
                }
            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception: Connect Func: " + ex.Message); }
        }

        /// <summary>
        /// Runs StoreNewKeyToUserList synchronously on the UI thread, so the caller waits until the
        /// list and the ListView have been updated.
        /// </summary>
        private void StoreNewKey(string HostDesc, string Key)
        {
            this.Dispatcher.Invoke((Action<string, string>)StoreNewKeyToUserList, System.Windows.Threading.DispatcherPriority.Normal, new object[] { HostDesc, Key });
        }

        /// <summary>
        /// Finds the first OnlineList row whose MachineName equals HostDesc. The offline and
        /// in-session lists are not searched. An empty Key and a non-empty Key take different
        /// paths.
        /// </summary>
        private void StoreNewKeyToUserList(string HostDesc, string Key)
        {
            // With an empty key, the matching row switches to key-entry mode with the "Enter Key"
            // error. CompleteHostList is then rebuilt in the order online, in-session, offline,
            // even if no row matched. The ListView refreshes only when a row changed.
            if (string.IsNullOrEmpty(Key))
            {
                Boolean Updated = false;
                foreach (var HostItem in OnlineList)
                {
                    if (HostDesc == HostItem.MachineName)
                    {
                        HostItem.ArrowIcon = "/Resources/uparrow.png";
                        HostItem.ShowArrowIcon = Visibility.Collapsed;
                        HostItem.GridBgColour = "#FEF4F4";
                        HostItem.ShowConnectionStatus = Visibility.Collapsed;
                        HostItem.ShowTextBox = Visibility.Visible;
                        HostItem.ShowConnectButton = Visibility.Visible;
                        HostItem.ShowAnimation = Visibility.Collapsed;
                        HostItem.ErrorHostKey = "Enter Key";

                        HostItem.ShowErrorHostKey = Visibility.Visible;
                        Updated = true;
                        break;
                    }
                }
                CompleteHostList.Clear();
                CompleteHostList.AddRange(OnlineList);
                CompleteHostList.AddRange(InsessionList);
                CompleteHostList.AddRange(OfflineList);
                if (Updated)
                    HostListView.Items.Refresh();
            }
            else
            {
                // With a non-empty key, the matching row takes the key and a white background. The
                // key is written to the host-description XML only when a row matched.
                // CompleteHostList is not rebuilt on this path.
                Boolean Updated = false;
                foreach (var HostItem in OnlineList)
                {
                    if (HostDesc == HostItem.MachineName)
                    {
                        HostItem.GridBgColour = "#FFFFFF";
                        HostItem.HostKey = Key;
                        Updated = true;
                        break;
                    }
                }
                if (Updated)
                {
                    ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(HostDesc, Key);
                    HostListView.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Sets ConnectingMsg to strMsg, then adjusts the instant-connect panel by status ID. Every
        /// matched ID shows SessionBtn and hides StartConnectStack. For an unmatched ID, only the
        /// message text changes and ErrorText stays hidden.
        /// </summary>
        private void UpdateConnectingMsg(string strStatusID, string strMsg)
        {
            try
            {

                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Visibility = Visibility.Collapsed;

                ConnectingMsg.Content = strMsg;
                // This branch also fires when the ID differs but the message text contains "1002".
                // It clears the session ID, the key box and the suggestion list.
                if (strStatusID.Equals("1002") || strMsg.Contains("1002"))
                {
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1011"))
                {
                    ErrorText.Visibility = Visibility.Collapsed;
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1021"))
                {
                    // IDs 1021, 1015, 1016 and 1017 show fixed error texts, 1014 shows strMsg
                    // itself, and 1011 and 1018 show no error.
                    ErrorText.Text = "Invalid key. Please try again after 2 mins";
                    ErrorText.Visibility = Visibility.Visible;
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1014"))
                {
                    ErrorText.Text = strMsg;
                    ErrorText.Visibility = Visibility.Visible;
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1015"))
                {
                    ErrorText.Text = "Incorrect key";
                    ErrorText.Visibility = Visibility.Visible;
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1016") || strStatusID.Equals("1017"))
                {
                    ErrorText.Text = "Unable to connect. Try again.";
                    ErrorText.Visibility = Visibility.Visible;
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1018"))
                {
                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception at update conn msg: " + ex.Message); }
        }

        /// <summary>
        /// Builds a MESSAGE_TO JSON string from the pipe fields and the cached public IP. The
        /// string goes to the ini file and a named event is signalled. Only status IDs "10" and
        /// "11" produce JSON. For any other ID, Value stays empty, but the empty value is still
        /// written and the event is still set.
        /// </summary>
        public void GetPipeDataMessageTo(string statusID, string bestProxy, string[] Msg, string color)
        {
            Pipe_Color = color;
            String strIP = string.Empty;
            string fromTopic = string.Empty;
            string fromMachineID = string.Empty;
            string fromUsername = string.Empty;
            string hostdesc = string.Empty;
            string isVoice = string.Empty;
            string viewerUsername = string.Empty;
            string fromTopicID = string.Empty;
            string preference = "1";
            string IconAvailable = "1";
            string rscp = "1";
            string currentDND = "1";

            // The public IP is cached in the General Settings IP key, so later calls skip the
            // lookup. The lookup tries GetPublicIP first, then an external echo URL with the
            // trailing newline trimmed. If that request throws, a fixed literal is stored. If the
            // download returns empty without throwing, nothing is cached and strIP stays empty.
            if (string.IsNullOrEmpty(ini.Read("IP", "General Settings")))
            {
                string pubIp = GetPublicIP();
                if (!string.IsNullOrEmpty(pubIp))
                {
                    ini.Write("IP", pubIp, "General Settings");
                    strIP = pubIp;
                }
                else
                {
                    try
                    {
                        pubIp = new System.Net.WebClient().DownloadString("http://icanhazip.com/");
                        RPCSuiteLog.WriteLogFile("Url failed , going to http://icanhazip.com/ request");
                        if (!string.IsNullOrEmpty(pubIp))
                        {
                            ini.Write("IP", pubIp.Trim('\n'), "General Settings");
                            strIP = pubIp.Trim('\n');
                        }

                    }
                    catch (Exception ex1)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while calling http://icanhazip.com/ request" + ex1.ToString());
                        ini.Write("IP", "1.1.1.1", "General Settings");
                        strIP = "1.1.1.1";
                    }
                }
            }
            else
            {
                strIP = ini.Read("IP", "General Settings");
            }

            string Value;
            Value = string.Empty;

            fromTopic = string.Empty;
            fromMachineID = string.Empty;
            fromTopicID = string.Empty;
            hostdesc = string.Empty;
            isVoice = string.Empty;
            viewerUsername = string.Empty;
            fromUsername = string.Empty;
            preference = "1";
            rscp = "1";
            IconAvailable = "1";
            currentDND = "1";
            // Msg needs at least 8 entries before any field is read; with fewer, every field keeps
            // its empty or "1" default. Index 2 (fromTopic) is parsed later as an integer ping.
            // Indices 3 to 7 are JSON-escaped, and 8 to 10 are optional. Entries 0 and 1 are not
            // read.
            if (Msg.Length > 7)
            {
                fromTopic = Msg[2];
                fromMachineID = JavaScriptStringEncode(Msg[3]);
                fromUsername = JavaScriptStringEncode(Msg[4]);
                hostdesc = JavaScriptStringEncode(Msg[5]);
                viewerUsername = JavaScriptStringEncode(Msg[6]);
                fromTopicID = JavaScriptStringEncode(Msg[7]);

                if (Msg.Length > 8)
                    preference = JavaScriptStringEncode(Msg[8]);
                if (Msg.Length > 9)
                    currentDND = JavaScriptStringEncode(Msg[9]);
                if (Msg.Length > 10)
                    IconAvailable = JavaScriptStringEncode(Msg[10]);
            }

            string hostPingRes = "1";
            // Quotes are removed from the proxy ping text before parsing. Both this value and
            // fromTopic must be integer text when non-empty, because Convert.ToInt32 throws on
            // anything else.
            string strLocalPing = GetProxyPingValue(bestProxy).Replace('"', ' ').Trim();
            RPCSuiteLog.WriteLogFile("strAck : " + fromTopic + ": strLocalPing: " + strLocalPing);
            int localPing = 0;
            int proxyPing = 0;
            if (!string.IsNullOrEmpty(strLocalPing))
            {
                localPing = Convert.ToInt32(strLocalPing);
            }
            if (!string.IsNullOrEmpty(fromTopic))
            {
                proxyPing = Convert.ToInt32(fromTopic);
            }

            // When a local ping exists, it is averaged with the topic ping using integer division.
            // For example, 81 and 40 give (81+40)/2 = 60, while a local value of 0 leaves 81. The
            // result is logged only; the ack field carries hostPingRes.
            if (localPing > 0)
                proxyPing = (proxyPing + localPing) / 2;

            hostPingRes = "1";
            RPCSuiteLog.WriteLogFile("proxyHostPingRes : " + proxyPing.ToString() + " :ip= " + strIP);

            // Status 10 and status 11 build the same JSON except that pno is "1" or "2". isVoice
            // is sent empty and rscp as "1".
            if (statusID == "10")
            {
                string pNum = "1";
                Value = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + fromMachineID + "\",\"to_username\":\"" + fromUsername + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + hostdesc + "\",\"conntype\":\"0\",\"ip\":\"" + JavaScriptStringEncode(strIP) + "\",\"issoundenabled\":\"" + isVoice + "\",\"viewer_username\":\"" + viewerUsername + "\",\"viewer_topicid\":\"" + fromTopicID + "\",\"pno\":\"" + pNum + "\",\"vproxy\":\"" + JavaScriptStringEncode(bestProxy) + "\",\"ack\":\"" + hostPingRes + "\",\"pref\":\"" + preference + "\",\"rscp\":\"" + rscp + "\",\"icon\":\"" + IconAvailable + "\",\"dnd\":\"" + currentDND + "\"}}";
                RPCSuiteLog.WriteLogFile("GetPipeDataMessageTo : StatusID [ " + statusID + "]");
            }
            else if (statusID == "11")
            {
                string pNumNext = "2";
                Value = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + fromMachineID + "\",\"to_username\":\"" + fromUsername + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + hostdesc + "\",\"conntype\":\"0\",\"ip\":\"" + JavaScriptStringEncode(strIP) + "\",\"issoundenabled\":\"" + isVoice + "\",\"viewer_username\":\"" + viewerUsername + "\",\"viewer_topicid\":\"" + fromTopicID + "\",\"pno\":\"" + pNumNext + "\",\"vproxy\":\"" + JavaScriptStringEncode(bestProxy) + "\",\"ack\":\"" + hostPingRes + "\",\"pref\":\"" + preference + "\",\"rscp\":\"" + rscp + "\",\"icon\":\"" + IconAvailable + "\",\"dnd\":\"" + currentDND + "\"}}";
            }

            // The value is stored under a key named by the Username entry of the DesktopIconClick
            // section, before the event is set, so a reader woken by the event finds it. The
            // Global\ prefix puts the event in the machine-wide namespace. A manual-reset event
            // stays signalled until something resets it.
            ini.Write(ini.Read("Username", "DesktopIconClick"), Value, "MessageTo Broadcast");
            RPCSuiteLog.WriteLogFile("GetPipeDataMessageTo : [" + Value + "]");
            EventWaitHandle WaitEventInitialSetting = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCMessageToHost");
            WaitEventInitialSetting.Set();
            RPCSuiteLog.WriteLogFile("MessageTo sent event set");
        }

        /// <summary>
        /// Saves the host, message and colour into the Pipe_* fields that other handlers read
        /// later, then branches on statusID. Most branches run their UI work through the Dispatcher
        /// or on new threads.
        /// </summary>
        public void GetPipeData(string statusID, string HostDesc, string Msg, string color, string PID = "")
        {
            Pipe_HostDesc = HostDesc;
            Pipe_Message = Msg;
            Pipe_Color = color;

            // Status 1020 starts the whiteboard toolbar on its own thread and clears Pipe_Message,
            // but it does not return. Because 1020 matches none of the later IDs, it also reaches
            // the final branch.
            if (statusID == "1020")
            {
                Pipe_Message = string.Empty;
                new Thread(() =>
                {
                    LaunchWhiteBoardToolBar(HostDesc, PID);
                }).Start();
            }

            if (statusID == "1019")
            {
                // The lambda reads the Pipe_HostDesc field when it runs on the UI thread, not the
                // HostDesc argument. A later GetPipeData call made before it runs can change which
                // toolbar it closes.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   (System.Windows.Forms.MethodInvoker)(() =>
                   {
                       // Status 1019 shows the closed notice, then a 7-second timer handles the
                       // close. The timer keeps one Tick handler however often 1019 comes. The
                       // viewer whiteboard toolbar for this host is closed and removed from the
                       // dictionary.
                       ViewerUnableToConnect.Text = "Partner has closed the Session";
                       ViewerUnableToConnect.Visibility = Visibility.Visible;
                       if (timerHostClose == null)
                           timerHostClose = new System.Windows.Threading.DispatcherTimer();

                       timerHostClose.Interval = TimeSpan.FromMilliseconds(7000);
                       timerHostClose.IsEnabled = true;
                       timerHostClose.Tick -= Timer_TickViewerClose;
                       timerHostClose.Tick += Timer_TickViewerClose;
                       WhiteBoardToolbar toolbar;
                       if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out toolbar) && toolbar != null)
                       {
                           ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                           toolbar.Close();
                       }
                   }));
                RPCSuiteLog.WriteLogFile("timerHostClose set");
                // Returning here keeps 1019 out of the final branch, so neither updateCon nor
                // UpdateOnlineList receives it.
                return;
            }

            if (statusID == "1999")
            {
                // Runs synchronously on the UI thread. It closes this host's viewer whiteboard
                // toolbar and the tracked partner-upgrade window, and it nulls the window field so
                // a later 2000 can open a new one.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    WhiteBoardToolbar toolbar;
                    if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out toolbar) && toolbar != null)
                    {
                        ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                        toolbar.Close();
                    }
                    if (RemotePartnerUpgrade != null)
                    {
                        RemotePartnerUpgrade.Close();
                        RemotePartnerUpgrade = null;
                    }
                }));
            }

            else if (statusID == "2000")
            {
                // The host is stored even when it is empty, but the event fires only for a
                // non-empty host. launchForUpdate reads HostDescForUpdate, so the field has to be
                // set before Invoke.
                HostDescForUpdate = HostDesc;
                if (!string.IsNullOrEmpty(HostDesc))
                {
                    PartnerUpgradeForHost.Invoke(null, null);
                }
            }

            else if (statusID == "2001")
            {
                // Same pattern as 2000: launchForUpdateStatus reads HostDescForOLDUpdate.
                HostDescForOLDUpdate = HostDesc;
                if (!string.IsNullOrEmpty(HostDesc))
                {
                    PartnerUpgradeMessage.Invoke(null, null);
                }
            }

            else if (statusID == "2002")
            {
                // The update check starts only while m_UpdateNowThread is null. The thread is set
                // to STA because WPF windows can only be created on STA threads.
                if (m_UpdateNowThread == null)
                {
                    m_UpdateNowThread = new Thread(new ThreadStart(CheckForUpdateVersion));
                    if (m_UpdateNowThread != null)
                    {
                        m_UpdateNowThread.SetApartmentState(ApartmentState.STA);
                        m_UpdateNowThread.Start();
                    }
                }
            }
            else if (statusID == "2003")
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (System.Windows.Forms.MethodInvoker)(() =>
                {
                    // Any earlier screenshot notification is closed before a new one is shown. The
                    // reused 7-second timer removes the Tick handler and adds it again, so it
                    // keeps a single handler.
                    if (NotificationforScreenshot != null)
                        NotificationforScreenshot.Close();

                    NotificationforScreenshot = new Notification.ScreenShotNotification("RemoteUpdateNotification",
                                      Msg, NotificationType.Information, true);
                    NotificationforScreenshot.Show();

                    if (ScreenshotNCloseTimer == null)
                        ScreenshotNCloseTimer = new System.Windows.Threading.DispatcherTimer();

                    ScreenshotNCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    ScreenshotNCloseTimer.IsEnabled = true;
                    ScreenshotNCloseTimer.Tick -= ScreenshotNotificationClose;
                    ScreenshotNCloseTimer.Tick += ScreenshotNotificationClose; ;
                }));
            }
            else if (statusID == "2004")
            {

                // A service type of "2" or "3" with ServiceStarted "1" marks the password as
                // changed and refreshes the UI. Every other combination runs
                // HandlePasswordChangeMsg on a new thread.
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        App.HasPasswordChanged = true;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (System.Windows.Forms.MethodInvoker)(() => { GeneralRefreshForXaml(); }));
                    }
                    else
                    {
                        new Thread(new ThreadStart(HandlePasswordChangeMsg)).Start();
                    }
                }
                else
                {
                    new Thread(new ThreadStart(HandlePasswordChangeMsg)).Start();
                }

                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else if (statusID == "2005")
            {
                RPCSuiteLog.WriteLogFile("RPC Toolbar - statusID [" + statusID + "]");
                RPCSuiteLog.WriteLogFile("RPC Toolbar - Hostdesc [" + HostDesc + "]");
                RPCSuiteLog.WriteLogFile("RPC Toolbar - Msg [" + Msg + "]");

                // A host's toolbar launches only on the first 2005 for that host, and only when
                // Msg is not "0". A first message of "0" still records the host in ToolBarDic, so
                // later 2005s for it launch nothing. HD_launch and sysIno_Alive pass on whether
                // health data is known and its running flag.
                bool launch = false;
                bool HD_launch = false;
                bool sysIno_Alive = false;

                if (!ToolBarDic.ContainsKey(HostDesc))
                {
                    ToolBarDic.Add(HostDesc, PID);
                    launch = true;
                }
                if (HealthDataDic.ContainsKey(HostDesc))
                {
                    sysIno_Alive = HealthDataDic[HostDesc];
                    HD_launch = true;
                }
                if (launch && Msg != "0")
                {
                    new Thread(() =>
                    {
                        LaunchToolbar(HostDesc, Msg, PID, HD_launch, sysIno_Alive);
                    }).Start();
                }

                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else if (statusID == "2006")
            {
                try
                {
                    string staticData = string.Empty;
                    // The last character of Msg is the OS type and the rest is the static data.
                    // For example, "DATA2" gives OStype from '2' and static data "DATA". An empty
                    // Msg throws and is caught by the general handler. Static data is stored only
                    // for the first 2006 per host.
                    OStype = Msg[Msg.Length - 1];
                    staticData = Msg.Remove(Msg.Length - 1, 1);

                    if (!HealthDataDic.ContainsKey(HostDesc))
                    {
                        HealthDataDic.Add(HostDesc, false);
                        HealthDataStaticDic.Add(HostDesc, staticData);
                    }

                    if (!string.IsNullOrEmpty(staticData) && rpcToolbar != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            rpcToolbar.ShowSystemInfo();
                        }));
                    }
                }
                catch (NullReferenceException) { RPCSuiteLog.WriteLogFile("ToolBar : Null reference exception : 2006"); }
                catch (Exception ex2) { RPCSuiteLog.WriteLogFile("HealthData : Exception on 2006 " + ex2.ToString()); }
            }
            else if (statusID == "2007")
            {
                try
                {
                    // Queues the host and JSON pair in JsonQue, which each HealthDataWindow
                    // receives by ref and reads from.
                    _Jqueue jQ;
                    jQ.m_host = HostDesc;
                    jQ.m_json = Msg;
                    JsonQue.Enqueue(jQ);
                }
                catch (Exception ex3) { RPCSuiteLog.WriteLogFile("HealthData : Exception on 2007" + ex3.ToString()); }
            }
            else if (statusID == "2008")
            {
                try
                {
                    if (!string.IsNullOrEmpty(Msg) && !string.IsNullOrEmpty(HostDesc))
                    {
                        RPCSuiteLog.WriteLogFile("HealthData : 2008 Msg ->" + Msg);

                        // ID_START_THREAD opens a window only when static data exists for the
                        // host. It marks the host as running, then opens a HealthDataWindow on the
                        // UI thread from a helper thread.
                        if (Msg == "ID_START_THREAD" && HealthDataStaticDic.ContainsKey(HostDesc))
                        {
                            try
                            {
                                HealthDataDic[HostDesc] = true;
                                new Thread(delegate ()
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        HDObject = new HealthDataWindow(HostDesc, ref JsonQue, HealthDataStaticDic[HostDesc], OStype);
                                        HDObject.IsHitTestVisible = true;
                                        HDObject.Activate();
                                        HDObject.Show();
                                    }));
                                }).Start();

                            }
                            catch (NullReferenceException) { RPCSuiteLog.WriteLogFile("HealthData : Null reference exception ID_START_THREAD"); }
                        }
                        else if (Msg == "ID_STOP_THREAD")
                        {
                            try
                            {
                                // ID_STOP_THREAD marks the host as stopped and empties the shared
                                // queue, which drops data queued for every host.
                                HealthDataDic[HostDesc] = false;
                                JsonQue.Clear();
                            }
                            catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : Exception at ID_STOP_THREAD"); }
                        }
                        else if (Msg == "ID_WIN_CLOSE" && HealthDataDic.ContainsKey(HostDesc))
                        {
                            try
                            {
                                // ID_WIN_CLOSE forgets both health-data entries, so the next 2006
                                // for this host stores new static data.
                                HealthDataDic.Remove(HostDesc);
                                HealthDataStaticDic.Remove(HostDesc);
                            }
                            catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : Exception at ID_WIN_CLOSE"); }

                            RPCSuiteLog.WriteLogFile("HealthData : HealthDataDic = " + HealthDataDic.Count() + " HealthDataStaticDic = " + HealthDataStaticDic.Count());
                        }
                    }
                }
                catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : All handle exception 2008"); }

            }
            else if (statusID == "500")
            {
                // MultipleMon gates the monitor popup per host: a new host starts as true, and the
                // flag is set to false before a popup is shown, so repeated 500s show one popup.
                // The dictionary is passed by ref to the popup.
                if (!MultipleMon.ContainsKey(HostDesc))
                    MultipleMon.Add(HostDesc, true);

                try
                {
                    if (!string.IsNullOrEmpty(Msg) && !string.IsNullOrEmpty(HostDesc) && MultipleMon[HostDesc])
                    {
                        MultipleMon[HostDesc] = false;

                        new Thread(delegate ()
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                MonitorMsg = new MultipleMonitorMsg(HostDesc, Msg, ref MultipleMon);
                                // This Sleep runs inside the dispatcher call, so the UI thread
                                // pauses for a second before the popup appears.
                                Thread.Sleep(1000);
                                MonitorMsg.Show();
                            }));
                        }).Start();
                    }

                }
                catch (Exception ex1) { RPCSuiteLog.WriteLogFile("Multiple Monitor Popup : Exception " + ex1); }
            }

            else if (statusID == "1018")
            {
                try
                {
                    // The popup entry is dropped and the event named by HostDesc is set only after
                    // a monitor popup has been created and the dictionary is non-empty. The viewer
                    // whiteboard toolbar is closed in either case.
                    if (MonitorMsg != null && MultipleMon.Count > 0)
                    {
                        if (MultipleMon.ContainsKey(HostDesc))
                            MultipleMon.Remove(HostDesc);

                        EventWaitHandle WaitEventHostHealthDataState = new EventWaitHandle(false, EventResetMode.ManualReset, @HostDesc);
                        WaitEventHostHealthDataState.Set();
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        WhiteBoardToolbar toolbar;
                        if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out toolbar) && toolbar != null)
                        {
                            ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                            toolbar.Close();
                        }
                    }));

                }
                catch (NullReferenceException ex) { RPCSuiteLog.WriteLogFile("Exception " + ex); }
            }

            else
            {
                // A message whose trimmed host matches the stored session ID goes to updateCon on
                // the UI thread with Pipe_Message, which is empty for 1020. Any other message goes
                // to UpdateOnlineList on a new thread with the original Msg.
                if (storedSessionIDText.Equals(HostDesc.Trim()))
                {
                    this.Dispatcher.BeginInvoke(updateCon, statusID, Pipe_Message);
                }
                else
                {
                    new Thread(() =>
                    {
                        UpdateOnlineList(statusID, HostDesc, Msg, color);
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Creates and shows the RPC toolbar on the UI thread. Invoke blocks until the constructor
        /// has used HostOSVer and WinOrMac, so resetting them afterwards keeps the next toolbar
        /// from reusing these values.
        /// </summary>
        private void LaunchToolbar(string HostDesc, string Msg, string PID, bool HD_launch, bool sysIno_Alive)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                rpcToolbar = new RPCToolbar(HostDesc, Msg, PID, this, HD_launch, sysIno_Alive, HostOSVer, WinOrMac);
                rpcToolbar.IsHitTestVisible = true;
                rpcToolbar.ShowInTaskbar = false;
                rpcToolbar.Show();
            }));
            HostOSVer = string.Empty;
            WinOrMac = 0;
            GC.Collect();
        }

        /// <summary>
        /// Opens a viewer whiteboard toolbar only when WhiteBoardToolbar reports none for this
        /// host. The new toolbar is registered in the dictionary that the 1018, 1019 and 1999
        /// handlers use to find and close it.
        /// </summary>
        private void LaunchWhiteBoardToolBar(string HostDesc, string PID)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!WhiteBoardToolbar.ViewerToolbarExist(HostDesc))
                {
                    ViewerWhiteboardToolbar = new WhiteBoardToolbar(HostDesc, PID);
                    ViewerWhiteboardToolbarThreadDict.Add(HostDesc, ViewerWhiteboardToolbar);
                    ViewerWhiteboardToolbar.Hostdesc.Text = "(" + HostDesc + ")";
                    ViewerWhiteboardToolbar.Hostdesc.ToolTip = HostDesc;
                    ViewerWhiteboardToolbar.Show();

                }
            }));
            GC.Collect();
        }

        #region Partner Upgrade
        //launching partner upgrade
        private void launchForUpdate(object sender, EventArgs args)
        {
            // Keeps at most one tracked upgrade window. The Closed handler clears the field so the
            // next 2000 can open another, and 1999 also closes and clears it.
            try {
                if (RemotePartnerUpgrade == null)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (System.Windows.Forms.MethodInvoker)(() =>
                        {
                            RemotePartnerUpgrade = new PartnerUpgrade("1", HostDescForUpdate);
                            RemotePartnerUpgrade.Show();
                            RemotePartnerUpgrade.Closed += (s, e) => RemotePartnerUpgrade = null;
                        }));
                }
            } catch(Exception ex) { RPCSuiteLog.WriteLogFile("exception launching for update: " + ex.ToString()); }
        }

        //setting for OLD partner updates
        private void launchForUpdateStatus(object sender, EventArgs args)
        {
            // Opens a new upgrade window in mode "2" on every call. It is held only in a local
            // variable, so the 1999 handler cannot close it.
            try {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                (System.Windows.Forms.MethodInvoker)(() =>
                {
                    PartnerUpgrade RemotePartnerUpgrade1 = new PartnerUpgrade("2", HostDescForOLDUpdate);
                    RemotePartnerUpgrade1.Show();
                }));
            } catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception updating status: " + ex.ToString()); }
        }
        #endregion
    }
}
