/*
 * Presents a Wake-on-LAN settings panel as a blocking in-window dialog and saves the chosen mode
 * to per-user keys of an INI settings file. ShowWakeOnLan loads the current desktop user's host
 * list file into a candidate list, restores the saved mode and mediators, then pumps the
 * dispatcher until an OK, Cancel or menu handler calls HideHandlerDialog, and returns App._result.
 * Mode 1 keeps up to five mediator machines, picked on an Add page fed from the candidate list;
 * mode 2 keeps a public IPv4 address and port; mode 0 turns the feature off. Saving writes the
 * settings and a HOST_DETAILS_UPDATE message string, then sets a named global event.
 */
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections;
using System.IO;
using System.Threading;
using System.Text;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for WakeOnLAN.xaml
    /// </summary>
    public partial class WakeOnLAN : UserControl
    {
        /// <summary>
        /// Set by HideHandlerDialog and polled by the wait loop in ShowWakeOnLan; reset to false
        /// each time the dialog opens, so an earlier close does not end the new wait at once.
        /// </summary>
        bool _hideRequest = false;

        /// <summary>
        /// Mediators currently chosen, bound as the ItemsSource of LocalMachineList. A plain List
        /// raises no change events, so each edit is followed by LocalMachineList.Items.Refresh to
        /// show it. WOLAdd_Click and the restore in ComboBox_SelectionChanged skip IDs already
        /// present.
        /// </summary>
        List<WolMachineDetails> SelectedMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Online hosts that can still be picked, rebuilt by PopulateOnlineList, which leaves out
        /// any ID already in SelectedMachineDetailsList; AddMediator_Click binds it to
        /// MediatorComp.
        /// </summary>
        List<WolMachineDetails> PotentialMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Wake-on-LAN keys live in a section named by the current desktop user, which is looked up
        /// again from Username in the DesktopIconClick section at every read and write.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Upper bound on chosen mediators, enforced by AddMediator_Click and WOLAdd_Click.
        /// </summary>
        int MAX_ALLOWED_MEDIATORS = 5;
        /// <summary>
        /// ID from General Settings, written as the second field of every saved mode-1 or mode-2
        /// WOLMID value.
        /// </summary>
        string MachineMacID = string.Empty;

        /// <summary>
        /// Builds the control hidden and pre-parses the saved mode into the fields; the online list
        /// is not loaded here, so mediator lookups only succeed once ShowWakeOnLan repeats this
        /// parsing.
        /// </summary>
        public WakeOnLAN()
        {
            InitializeComponent();
            this.Visibility = Visibility.Collapsed;
            SelectedMachineDetailsList.Clear();
            ConfigureWOL.Visibility = Visibility.Visible;
            PotentialMachineDetailsList.Clear();
            LocalMachineList.ItemsSource = SelectedMachineDetailsList;
            MachineMacID = ini.Read("ID", "General Settings");
            string WolString = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim();
            // The old WOL key is used only when WOLMID is empty and WOL has a value; WOL stores
            // mediators by machine name, WOLMID stores them by machine ID.
            if (string.IsNullOrEmpty(WolString) && !string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                //Old WOL details.
                WolString = ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim();
                // Same parsing as the WOLMID branch below, except that mediator entries are
                // matched by MachineName.
                string[] WOLValues = WolString.Split('|');
                try
                {
                    if (WolString.StartsWith("2|"))
                    {
                        // A mode-2 value with any other part count selects mode 1 with the address
                        // and port left unfilled.
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WolString.StartsWith("1|"))
                    {
                        // PotentialMachineDetailsList was cleared above and nothing fills it
                        // before this loop, so here each entry is logged as not found;
                        // ShowWakeOnLan repeats the lookup after PopulateOnlineList has filled the
                        // list.
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            if (PotentialMachineDetailsList.Any(a => a.MachineName == WOLValues[index]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName == WOLValues[index]);
                                    if (existingDetail != null)
                                        SelectedMachineDetailsList.Add(existingDetail);
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index += 1;
                        }
                        // Needed because the bound list raises no change events.
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        // An empty value or any other prefix selects mode 0, Wake-on-LAN off.
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception exp)
                {
                    // Any exception while parsing is logged and falls back to mode 0.
                    RPCSuiteLog.WriteLogFile("Exception loading old WOL details " + exp.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
                // The old "WOL" key stays: ShowWakeOnLan reads it again once the online list is
                // loaded, and removes it there.
            }
            else
            {
                // An empty WOLMID with no old WOL value also lands here: splitting gives [''], no
                // prefix matches, and the mode falls to 0.
                string[] WOLValues = WolString.Split('|');
                try
                {
                    if (WolString.StartsWith("2|"))
                    {
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WolString.StartsWith("1|"))
                    {
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            if (PotentialMachineDetailsList.Any(a => a.MachineID == WOLValues[index]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineID == WOLValues[index]);
                                    if (existingDetail != null)
                                        SelectedMachineDetailsList.Add(existingDetail);
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index += 1;
                        }
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception exp)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading WOL details " + exp.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
            }
        }

        UIElement _parent;

        public void SetParent(UIElement parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// Blocks the caller until the dialog closes and returns App._result; the handlers set it
        /// to true only after a successful mode-1 or mode-2 save, and to false for Cancel, the menu
        /// item or a mode-0 save. State is reset before the saved settings are parsed, so mediators
        /// from an earlier opening do not carry over.
        /// </summary>
        public bool ShowWakeOnLan()
        {
            SelectedMachineDetailsList.Clear();
            ConfigureWOL.Visibility = Visibility.Visible;
            PotentialMachineDetailsList.Clear();
            LocalMachineList.ItemsSource = SelectedMachineDetailsList;
            MachineMacID = ini.Read("ID", "General Settings");
            // Must run before the parsing below, since the mode-1 branches can only resolve saved
            // mediators found in the freshly loaded PotentialMachineDetailsList; if loading fails,
            // it shows a message and every saved mediator is then logged as not found.
            PopulateOnlineList();
            string WolString = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim();

            if (string.IsNullOrEmpty(WolString) && !string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                //Old WOL details.
                WolString = ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim();
                // Old format: a saved name picks the first online entry with that name, taking
                // that entry's current ID.
                string[] WOLValues = WolString.Split('|');
                try
                {
                    if (WolString.StartsWith("2|"))
                    {
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WolString.StartsWith("1|"))
                    {
                        // Index 2 skips the mode field and the stored ID.
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            if (PotentialMachineDetailsList.Any(a => a.MachineName == WOLValues[index]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName == WOLValues[index]);
                                    if (existingDetail != null)
                                        SelectedMachineDetailsList.Add(existingDetail);
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index += 1;
                        }
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception exp)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading old WOL details " + exp.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
                // The old key is deleted whether or not parsing succeeded; WOLMID is written only
                // when OK saves.
                ini.DeleteKey("WOL", ini.Read("Username", "DesktopIconClick"));
            }
            else
            {
                // Current format: mediators are matched by MachineID, and an ID missing from the
                // online list is logged and left out of the selection.
                string[] WOLValues = WolString.Split('|');
                try
                {
                    if (WolString.StartsWith("2|"))
                    {
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WolString.StartsWith("1|"))
                    {
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            if (PotentialMachineDetailsList.Any(a => a.MachineID == WOLValues[index]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineID == WOLValues[index]);
                                    if (existingDetail != null)
                                        SelectedMachineDetailsList.Add(existingDetail);
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index += 1;
                        }
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception exp)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading WOL details " + exp.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
            }
            // Made visible only after every field has been filled.
            this.Visibility = Visibility.Visible;
            _hideRequest = false;

            // Nested wait on the UI thread: invoking an empty delegate at Background priority
            // makes the dispatcher work through pending input and rendering before it returns, so
            // the dialog's buttons stay responsive, and the 20 ms sleep keeps the loop from
            // spinning. It ends when a handler calls HideHandlerDialog or when the dispatcher is
            // shutting down.
            while (!_hideRequest)
            {
                if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                System.Threading.Thread.Sleep(20);
            }

            return App._result;
        }

        /// <summary>
        /// Ends the wait loop in ShowWakeOnLan on its next pass; callers set App._result before
        /// this, since the loop returns that value.
        /// </summary>
        private void HideHandlerDialog()
        {
            _hideRequest = true;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closing from the menu counts as a cancel: nothing is saved and the result is false.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            App._result = false;
            HideHandlerDialog();
        }

        private void AddMediator_Click(object sender, RoutedEventArgs e)
        {
            // The Add page opens only while fewer than MAX_ALLOWED_MEDIATORS (5) mediators are
            // chosen; WOLAdd_Click additionally stops once the remaining slots are filled.
            if (SelectedMachineDetailsList.Count < MAX_ALLOWED_MEDIATORS)
            {

                // Switches to the Add page by collapsing the configure panel, then rebuilds the
                // candidate list; PopulateOnlineList leaves out mediators already chosen, so only
                // new machines are offered.
                MediatorComp.UnselectAll();
                ConfigureWOL.Visibility = Visibility.Collapsed;
                headingLabel.Content = "Add mediator computers";
                PotentialMachineDetailsList.Clear();
                MediatorComp.ItemsSource = PotentialMachineDetailsList;
                PopulateOnlineList();
                MediatorComp.Items.Refresh();
                // PopulateOnlineList shows its own message and makes ConfigureWOL visible again
                // whenever it fails. Checking that the panel is still collapsed limits this
                // message to a load that worked but left no candidates, for example when every
                // online host is already chosen.
                if (PotentialMachineDetailsList.Count == 0 && ConfigureWOL.Visibility == Visibility.Collapsed)
                {
                    RPCSuiteLog.WriteLogFile("No More Computers Available as mediator for WOL");

                    // The main-window controls and this grid are disabled before the message call
                    // and re-enabled after it returns; every message in this file uses the same
                    // pattern.
                    CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                    suiteObj.DisableEnableControl(false);
                    this.RPCMessageBox.SetParent(this);
                    WakeOnLANGrid.IsEnabled = false;
                    this.RPCMessageBox.ShowHandlerDialog("No computers available", 1, "Add mediator computers");
                    WakeOnLANGrid.IsEnabled = true;
                    suiteObj.DisableEnableControl(true);
                    // Goes back to the configure page, since there is nothing to add.
                    ConfigureWOL.Visibility = Visibility.Visible;
                    headingLabel.Content = "Configure Wake-on-LAN";
                }
            }
            else
            {
                // At the limit the Add page is not opened. The message text states the limit of 5
                // on its own, so it must be kept in step with MAX_ALLOWED_MEDIATORS.
                LocalMachineList.Items.Refresh();
                CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                suiteObj.DisableEnableControl(false);
                this.RPCMessageBox.SetParent(this);
                WakeOnLANGrid.IsEnabled = false;
                this.RPCMessageBox.ShowHandlerDialog("You can add a maximum of 5 mediator computers", 1, "Add mediator computers");
                WakeOnLANGrid.IsEnabled = true;
                suiteObj.DisableEnableControl(true);
            }
        }

        private void RemoveMediator_Click(object sender, RoutedEventArgs e)
        {
            // Removes each selected row from the bound list; the view updates only through
            // Items.Refresh after the loop, and with no selection the method only refreshes.
            if (LocalMachineList.SelectedItems.Count > 0)
            {
                foreach (WolMachineDetails item in LocalMachineList.SelectedItems)
                {
                    try
                    {

                        // Matching by MachineID removes the stored entry with that ID even when
                        // the row object is a different instance.
                        if (SelectedMachineDetailsList.Any(a => a.MachineID == item.MachineID))
                        {
                            try
                            {
                                WolMachineDetails existingDetail = SelectedMachineDetailsList.Find(m => m.MachineID == item.MachineID);
                                if (existingDetail != null)
                                    SelectedMachineDetailsList.Remove(existingDetail);
                            }
                            catch (Exception)
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't remove " + item + " from machine list");
                            }
                        }
                    }
                    catch (Exception) { continue; }
                }
            }
            LocalMachineList.Items.Refresh();
        }

        /// <summary>
        /// Switches between the two detail panels and, when a panel has no data yet, fills it from
        /// that mode's last saved values: 'WOL Local' for mode 1 and 'WOL Public' for mode 2.
        /// Saving mode 0 keeps those keys, so switching back restores them.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WOLCombo.SelectedIndex == 1)
            {
                LocalMachineList.Items.Refresh();
                WOLLocalNetwork.Visibility = Visibility.Visible;
                WOLPublicIP.Visibility = Visibility.Collapsed;
                if (SelectedMachineDetailsList.Count == 0)
                {
                    // WOL Local holds mediator names, each preceded by a pipe: '|PC1|PC2' splits
                    // into ['', 'PC1', 'PC2'], which is why the loop starts at index 1 and needs
                    // more than one part.
                    string MediatorString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                    if (!string.IsNullOrEmpty(MediatorString.Trim()))
                    {
                        string[] MediatorValues = MediatorString.Split('|');
                        if (MediatorValues.Length > 1)
                        {
                            for (int index = 1; index < MediatorValues.Length; index += 1)
                            {
                                // Names are resolved against the current online list and skipped
                                // when that machine's ID is already chosen; names that are not
                                // online are only logged.
                                if (PotentialMachineDetailsList.Any(a => a.MachineName == MediatorValues[index]))
                                {
                                    try
                                    {
                                        WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName == MediatorValues[index]);
                                        if (existingDetail != null && !SelectedMachineDetailsList.Any(m => m.MachineID == existingDetail.MachineID))
                                            SelectedMachineDetailsList.Add(existingDetail);
                                    }
                                    catch (Exception)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't get " + MediatorValues[index] + " in latest online list");
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't find " + MediatorValues[index] + " in latest online list");
                                }
                            }
                        }
                    }
                }
            }
            else if (WOLCombo.SelectedIndex == 2)
            {
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
                WOLPublicIP.Visibility = Visibility.Visible;
                // Runs when either field is blank, and then may replace both. 'WOL Public' is
                // stored as 'address|port', so exactly two parts fill both fields; otherwise only
                // the port is set, to 9, and the address is left as it is.
                if (string.IsNullOrEmpty(Port.Text.Trim()) || string.IsNullOrEmpty(PublicIpAddress.Text.Trim()))
                {
                    string[] WOLValues = ini.Read("WOL Public", ini.Read("Username", "DesktopIconClick")).Split('|');
                    if (WOLValues.Length == 2)
                    {
                        PublicIpAddress.Text = WOLValues[0];
                        Port.Text = WOLValues[1];
                    }
                    else
                    {
                        Port.Text = "9";
                    }
                }
            }
            else
            {
                // Mode 0, or any index without a panel, hides both panels.
                WOLPublicIP.Visibility = Visibility.Collapsed;
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Validates and saves the selected mode. Each successful save writes WOLMID in the user's
        /// section, stores a HOST_DETAILS_UPDATE JSON string under 'WOL Updated', then sets the
        /// named event; because the settings are written first, anything waiting on the event finds
        /// the values already there. A failed check shows a message and leaves the dialog open.
        /// </summary>
        private void WOLOK_Click(object sender, RoutedEventArgs e)
        {
            if (WOLCombo.SelectedIndex == 1)
            {
                if (SelectedMachineDetailsList.Count > 0)
                {
                    string WolValue = string.Empty;
                    string MediatorString = string.Empty;
                    // Example with chosen mediators (m1, PC1) and (m2, PC2) and MachineMacID X:
                    // WolValue becomes '1|X|m1|m2' for WOLMID and MediatorString becomes
                    // '|PC1|PC2' for 'WOL Local', whose leading pipe matches the index-1 loop in
                    // ComboBox_SelectionChanged.
                    WolValue = "1" + "|" + MachineMacID;
                    foreach (WolMachineDetails mdetails in SelectedMachineDetailsList)
                    {
                        MediatorString = MediatorString + "|" + mdetails.MachineName;
                        WolValue = WolValue + "|" + mdetails.MachineID;
                    }
                    ini.Write("WOLMID", WolValue, ini.Read("Username", "DesktopIconClick"));
                    ini.Write("WOL Local", MediatorString, ini.Read("Username", "DesktopIconClick"));
                    // Built by concatenation: with WolValue '1|X|m1' the stored text is
                    // {"message_type":"HOST_DETAILS_UPDATE","details":{"wol":"1|X|m1"}}.
                    string hostDetailUpdate = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WolValue + "\"}}";
                    ini.Write("WOL Updated", hostDetailUpdate, ini.Read("Username", "DesktopIconClick"));
                    // Created, or opened if it already exists, in the Global kernel namespace so
                    // it is visible across sessions; as a manual-reset event it stays signalled
                    // until something resets it.
                    EventWaitHandle lockWOL = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    lockWOL.Set();
                    RPCSuiteLog.WriteLogFile("WOL Update");

                    App._result = true;
                    HideHandlerDialog();
                }
                else
                {
                    // Mode 1 needs at least one mediator; nothing is saved and the dialog stays
                    // open.
                    CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                    suiteObj.DisableEnableControl(false);
                    this.RPCMessageBox.SetParent(this);
                    WakeOnLANGrid.IsEnabled = false;
                    this.RPCMessageBox.ShowHandlerDialog("Select computers to act as mediators", 1, "Add mediator computers");
                    WakeOnLANGrid.IsEnabled = true;
                    suiteObj.DisableEnableControl(true);
                }
            }
            else if (WOLCombo.SelectedIndex == 2)
            {
                // The empty check uses the untrimmed text, so an address made only of spaces
                // passes here and is then rejected by ValidateIPv4 with 'Enter a valid Public IP'.
                if (string.IsNullOrEmpty(PublicIpAddress.Text))
                {
                    CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                    suiteObj.DisableEnableControl(false);
                    this.RPCMessageBox.SetParent(this);
                    WakeOnLANGrid.IsEnabled = false;
                    this.RPCMessageBox.ShowHandlerDialog("Enter a Public IP", 1, "Information missing");
                    WakeOnLANGrid.IsEnabled = true;
                    suiteObj.DisableEnableControl(true);
                    PublicIpAddress.Focus();
                }
                else
                {
                    if (ValidateIPv4(PublicIpAddress.Text))
                    {
                        if (string.IsNullOrEmpty(Port.Text.Trim()))
                        {
                            Port.Text = "9";
                            string WolValue = string.Empty;
                            WolValue = "2" + "|" + MachineMacID + "|" + PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                            string WOLValuePublic = string.Empty;
                            WOLValuePublic = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                            ini.Write("WOLMID", WolValue, ini.Read("Username", "DesktopIconClick"));
                            ini.Write("WOL Public", WOLValuePublic, ini.Read("Username", "DesktopIconClick"));
                            string hostDetailUpdate = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WolValue + "\"}}";
                            ini.Write("WOL Updated", hostDetailUpdate, ini.Read("Username", "DesktopIconClick"));
                            EventWaitHandle lockWOL = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                            lockWOL.Set();
                            RPCSuiteLog.WriteLogFile("WOL Update");

                            App._result = true;
                            HideHandlerDialog();
                        }
                        else
                        {
                            if (ValidatePort(Port.Text.Trim()))
                            {
                                string WolValue = string.Empty;
                                WolValue = "2" + "|" + MachineMacID + "|" + PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                string WOLValuePublic = string.Empty;
                                WOLValuePublic = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                ini.Write("WOLMID", WolValue, ini.Read("Username", "DesktopIconClick"));
                                ini.Write("WOL Public", WOLValuePublic, ini.Read("Username", "DesktopIconClick"));
                                string hostDetailUpdate = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WolValue + "\"}}";
                                ini.Write("WOL Updated", hostDetailUpdate, ini.Read("Username", "DesktopIconClick"));
                                EventWaitHandle lockWOL = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                                lockWOL.Set();
                                RPCSuiteLog.WriteLogFile("WOL Update");

                                App._result = true;
                                HideHandlerDialog();
                            }
                            else
                            {
                                CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                                suiteObj.DisableEnableControl(false);
                                this.RPCMessageBox.SetParent(this);
                                WakeOnLANGrid.IsEnabled = false;
                                this.RPCMessageBox.ShowHandlerDialog("Enter a valid port number", 1, "Incorrect information");
                                WakeOnLANGrid.IsEnabled = true;
                                suiteObj.DisableEnableControl(true);
                                Port.Focus();

                            }
                        }
                    }
                    else
                    {
                        CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                        suiteObj.DisableEnableControl(false);
                        this.RPCMessageBox.SetParent(this);
                        WakeOnLANGrid.IsEnabled = false;
                        this.RPCMessageBox.ShowHandlerDialog("Enter a valid Public IP", 1, "Incorrect information");
                        WakeOnLANGrid.IsEnabled = true;
                        suiteObj.DisableEnableControl(true);
                        PublicIpAddress.Focus();
                    }
                }
            }
            else if (WOLCombo.SelectedIndex == 0)
            {
                // Mode 0 saves an empty WOLMID and an update message with an empty wol value, but
                // returns false like Cancel; 'WOL Local' and 'WOL Public' are kept for
                // ComboBox_SelectionChanged to restore later.
                string WolValue = string.Empty;
                ini.Write("WOLMID", WolValue, ini.Read("Username", "DesktopIconClick"));
                string hostDetailUpdate = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WolValue + "\"}}";
                ini.Write("WOL Updated", hostDetailUpdate, ini.Read("Username", "DesktopIconClick"));
                EventWaitHandle lockWOL = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                lockWOL.Set();
                RPCSuiteLog.WriteLogFile("WOL Update");

                App._result = false;
                HideHandlerDialog();
            }
        }

        /// <summary>
        /// Discards the edits: nothing is written, and the lists are rebuilt from the saved
        /// settings the next time ShowWakeOnLan runs.
        /// </summary>
        private void WOLCancel_Click(object sender, RoutedEventArgs e)
        {
            App._result = false;
            HideHandlerDialog();
        }

        /// <summary>
        /// Moves the picked candidates into the chosen list, up to the limit. With 3 already
        /// chosen, numMediatorsRequired starts at 2, so picking four new machines adds the first
        /// two in SelectedItems order and drops the rest. A pick whose ID is already chosen is
        /// skipped without using a slot.
        /// </summary>
        private void WOLAdd_Click(object sender, RoutedEventArgs e)
        {
            if (MediatorComp.SelectedItems.Count > 0)
            {
                int numMediatorsRequired = MAX_ALLOWED_MEDIATORS;
                numMediatorsRequired = numMediatorsRequired - SelectedMachineDetailsList.Count;
                foreach (WolMachineDetails machine in MediatorComp.SelectedItems)
                {

                    if (!SelectedMachineDetailsList.Any(m => m.MachineID == machine.MachineID))
                    {
                        SelectedMachineDetailsList.Add(machine);
                        numMediatorsRequired--;
                    }
                    if (numMediatorsRequired < 1)
                        break;
                }
                // Goes back to the configure page after adding.
                ConfigureWOL.Visibility = Visibility.Visible;
                headingLabel.Content = "Configure Wake-on-LAN";
                LocalMachineList.Items.Refresh();
            }
            else
            {
                CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                suiteObj.DisableEnableControl(false);
                this.RPCMessageBox.SetParent(this);
                WakeOnLANGrid.IsEnabled = false;
                this.RPCMessageBox.ShowHandlerDialog("Select a computer to add as mediator", 1, "CalvaBex Confirmation");
                WakeOnLANGrid.IsEnabled = true;
                suiteObj.DisableEnableControl(true);
            }
        }
        /// <summary>
        /// Leaves the Add page without adding anything; the chosen list is unchanged.
        /// </summary>
        private void WOLClose_Click(object sender, RoutedEventArgs e)
        {
            LocalMachineList.Items.Refresh();
            ConfigureWOL.Visibility = Visibility.Visible;
            headingLabel.Content = "Configure Wake-on-LAN";
        }

        private bool ValidateIPv4(string ipString)
        {
            byte tempForParsing;
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }

        /// <summary>
        /// Accepts whole numbers from 0 to 65535 inclusive. '70000' fails the range check, and text
        /// that Convert.ToInt32 cannot parse or that overflows Int32 throws and is reported as
        /// invalid through the catch.
        /// </summary>
        private bool ValidatePort(string portString)
        {
            try
            {
                int port = Convert.ToInt32(portString);
                if (port >= 0 && port <= 65535)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the current desktop user's host list file and returns true only when it holds
        /// hosts. The file name is the Base64 of the user name's UTF-8 bytes plus '.rpc' under
        /// App.dataPath, so user 'ab' gives 'YWI=.rpc'. ListOfHosts is reset to empty first, so it
        /// is empty on every false return.
        /// </summary>
        private bool GetLatestHostList(ref string ListOfHosts)
        {
            int iRetryCount = 0;
            string currentDesktopIconUser = ini.Read("Username", "DesktopIconClick");
            ListOfHosts = string.Empty;
            while (true)
            {
                try
                {
                    string userKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(currentDesktopIconUser));
                    RPCSuiteLog.WriteLogFile("Reading file for user - " + currentDesktopIconUser);
                    if (File.Exists(App.dataPath + userKey + ".rpc"))
                    {
                        string ListOfMachines = string.Empty;
                        // Taken under the shared lock object from CommonUtilityFunctions, so the
                        // read does not overlap other code in this process that holds the same
                        // lock.
                        lock (CommonUtilityFunctions._lockObject)
                        {
                            ListOfMachines = File.ReadAllText(App.dataPath + userKey + ".rpc");
                        }
                        if (string.IsNullOrEmpty(ListOfMachines))
                        {
                            RPCSuiteLog.WriteLogFile("No hostlist to read from (empty) file");
                            return false;
                        }
                        else if (ListOfMachines.Trim() == "removed host")
                        {
                            // A file reading 'removed host' falls back to App.LastReadHostList,
                            // unless that is empty or contains an empty host_details array.
                            if (!string.IsNullOrEmpty(App.LastReadHostList) && !App.LastReadHostList.Contains("host_details\":" + "[]"))
                            {
                                ListOfHosts = App.LastReadHostList;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (ListOfMachines.Trim() == "No Hosts" || ListOfMachines.Contains("host_details\":" + "[]"))
                        {
                            // The empty-array test matches only the exact text host_details":[]
                            // with no space after the colon.
                            return false;
                        }
                        else
                        {
                            ListOfHosts = ListOfMachines;
                            return true;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("File " + App.dataPath + userKey + ".rpc" + " not found");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A failed read is retried after 10 ms; after three retries, four attempts in
                    // all, the error is logged and false is returned.
                    if (iRetryCount < 3)
                    {
                        Thread.Sleep(10);
                        iRetryCount++;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + e.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds PotentialMachineDetailsList from the JSON host list by walking the top-level
        /// host_details array, whose key is compared case-insensitively. Each entry with
        /// host_status '1' becomes a candidate unless its ID is already chosen. A failed read, or
        /// an ArgumentException while parsing, logs the problem, shows a message and returns to the
        /// configure page.
        /// </summary>
        private void PopulateOnlineList()
        {
            PotentialMachineDetailsList.Clear();
            string sOut = string.Empty;
            if (GetLatestHostList(ref sOut))
            {
                if (!string.IsNullOrEmpty(sOut))
                {
                    string clientUsername = "";
                    string hostName = "";
                    clientUsername = ini.Read("Username", "RegSettings");
                    hostName = ini.Read("Host Description", "RegSettings");
                    string currentUser = ini.Read("Username", "DesktopIconClick");
                    try
                    {
                        // Raised to Int32.MaxValue because JavaScriptSerializer otherwise rejects
                        // input longer than its default limit with an exception.
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        jss.MaxJsonLength = Int32.MaxValue;
                        // A JSON object deserializes to Dictionary<string, object>, which
                        // enumerates as KeyValuePair<string, object> items; JSON arrays come back
                        // as object[].
                        ICollection listOfHost = jss.DeserializeObject(sOut) as ICollection;
                        jss.DeserializeObject(App.LastReadHostList);
                        object valuesCurrentList = new object();
                        int totalHost = 0;
                        foreach (KeyValuePair<string, object> item in listOfHost)
                        {
                            if (item.Key.ToLower() == "host_details")
                            {
                                valuesCurrentList = item.Value;
                                totalHost = ((object[])item.Value).Length;
                                break;
                            }
                        }
                        // totalHost stays 0 when there is no host_details key or its array is
                        // empty, so nothing is added.
                        if (valuesCurrentList != null && totalHost > 0)
                        {
                            for (int i = 0; i < totalHost; i++)
                            {
                                try
                                {
                                    // A missing host_name, machine_id or host_status leaves its
                                    // output null, so ToString throws and the catch at the end of
                                    // the loop skips that entry; an entry that is not a dictionary
                                    // is skipped the same way.
                                    object myValue = ((object[])valuesCurrentList)[i];
                                    object output = new object();
                                    string host_name = string.Empty;
                                    ((Dictionary<string, object>)myValue).TryGetValue("host_name", out output);
                                    host_name = output.ToString();
                                    object machoutput = new object();
                                    string machine_id = string.Empty;
                                    ((Dictionary<string, object>)myValue).TryGetValue("machine_id", out machoutput);
                                    machine_id = machoutput.ToString();
                                    object statusoutput = new object();
                                    ((Dictionary<string, object>)myValue).TryGetValue("host_status", out statusoutput);
                                    if (statusoutput.ToString().Trim().Equals("1"))
                                    {
                                        // An entry is left out when ServiceType is 2 or 3,
                                        // ServiceStarted is 1, the RegSettings user equals the
                                        // current desktop user and the entry's name equals the
                                        // Host Description setting; all of these are compared
                                        // after trimming.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            && (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && clientUsername.Trim() == currentUser.Trim() && hostName.Trim() == host_name.Trim()))
                                        { }
                                        else
                                        {
                                            // IDs not yet chosen become candidates, so a chosen ID
                                            // is never offered on the Add page.
                                            if (!SelectedMachineDetailsList.Any(a => a.MachineID == machine_id))
                                            {
                                                WolMachineDetails mediatordetails = new WolMachineDetails();
                                                mediatordetails.MachineID = machine_id;
                                                mediatordetails.MachineName = host_name;
                                                PotentialMachineDetailsList.Add(mediatordetails);
                                            }
                                            else if (!SelectedMachineDetailsList.Any(a => a.MachineName == host_name && a.MachineID == machine_id))
                                            {
                                                try
                                                {
                                                    // A chosen ID whose name has changed online is
                                                    // replaced by a new entry with the current name, so
                                                    // the next save writes that name to 'WOL Local'.
                                                    // SingleOrDefault throws if the ID occurs more than
                                                    // once; that is logged and the list is left as it
                                                    // was.
                                                    WolMachineDetails existingDetail = SelectedMachineDetailsList.SingleOrDefault(r => r.MachineID == machine_id);
                                                    if (existingDetail != null)
                                                        SelectedMachineDetailsList.Remove(existingDetail);
                                                    WolMachineDetails mediatordetails = new WolMachineDetails();
                                                    mediatordetails.MachineID = machine_id;
                                                    mediatordetails.MachineName = host_name;
                                                    SelectedMachineDetailsList.Add(mediatordetails);
                                                }
                                                catch (Exception exp)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Exception updating host name for UI - WOL: " + exp.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception) { continue; }
                            }
                        }
                    }
                    catch (System.ArgumentException argException)
                    {
                        // JavaScriptSerializer reports malformed JSON as an ArgumentException;
                        // only that exception type is handled here.
                        RPCSuiteLog.WriteLogFile("Exception for WOL: " + argException.ToString());
                        CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                        suiteObj.DisableEnableControl(false);
                        WakeOnLANGrid.IsEnabled = false;
                        this.RPCMessageBox.SetParent(this);
                        this.RPCMessageBox.ShowHandlerDialog("Unable to fetch Latest Online List. Try again later.", 1, "");
                        WakeOnLANGrid.IsEnabled = true;
                        suiteObj.DisableEnableControl(true);
                        ConfigureWOL.Visibility = Visibility.Visible;
                        headingLabel.Content = "Configure Wake-on-LAN";
                    }
                }
            }
            else
            {
                // Reached on every false return from GetLatestHostList, including a missing file,
                // an empty list or repeated read errors.
                RPCSuiteLog.WriteLogFile("No hosts found for WOL");
                CalvaBexSuit suiteObj = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                suiteObj.DisableEnableControl(false);
                this.RPCMessageBox.SetParent(this);
                WakeOnLANGrid.IsEnabled = false;
                this.RPCMessageBox.ShowHandlerDialog("Unable to fetch Online Computers List. Try again later.", 1, "Add mediator computers");
                WakeOnLANGrid.IsEnabled = true;
                suiteObj.DisableEnableControl(true);
                ConfigureWOL.Visibility = Visibility.Visible;
                headingLabel.Content = "Configure Wake-on-LAN";
            }
        }

        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsNumeric(e);
        }

        /// <summary>
        /// Marking the event handled blocks the text, so input that does not parse as an int, such
        /// as a letter typed into the port box, never reaches the field.
        /// </summary>
        private void CheckIsNumeric(System.Windows.Input.TextCompositionEventArgs e)
        {
            int i;
            if (!int.TryParse(e.Text, out i))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets through text that parses as an int, is a complete dotted IPv4 address, or is a
        /// single dot, which for typed characters means digits and dots. It does not check the
        /// address as a whole; ValidateIPv4 does that on OK.
        /// </summary>
        private void CheckIsValidIP(System.Windows.Input.TextCompositionEventArgs e)
        {
            int i;
            if ((!int.TryParse(e.Text, out i)) && (!ValidateIPv4(e.Text)) && (e.Text != "."))
            {
                e.Handled = true;
            }
        }

        private void PublicIpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsValidIP(e);
        }

        /// <summary>
        /// Sets the application-wide Mouse.OverrideCursor to a hand while the pointer is over the
        /// button, and the paired MouseLeave handler sets it back to an arrow; both leave the
        /// cursor alone while this control shows the wait cursor. The handlers below repeat this
        /// for each button.
        /// </summary>
        private void AddMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void AddMediator_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RemoveMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void RemoveMediator_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void WOLOK_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void WOLOK_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void WOLCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void WOLCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void WOLAdd_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void WOLAdd_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same hand-and-arrow pair for the Close button on the Add page.
        /// </summary>
        private void WOLClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        private void WOLClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
