/*
 * Runs a WPF window where the user picks one of three proxy modes: no proxy, a proxy read from the
 * Windows Internet Settings registry values, or a manually entered server and port with an
 * optional user name and password. Everything is stored in the Proxy Settings section of
 * RPCSettings.ini. On load, the stored proxytype selects a radio button, and that button's handler
 * enables, clears or fills the fields; the manual handler then refills them from the ini file. OK
 * runs a chain of update methods (server, port, type, user name, password), each writing one key
 * and calling the next, and an empty required field stops the chain. The change flags the chain
 * sets decide whether OK signals two named global events and closes the window, while the close
 * icon signals only one of them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Interop;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : Window
    {
        /// <summary>
        /// Settings store shared by every load and update method; Loaded replaces it with a fresh
        /// instance on the same file before reading.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Position that StateChanged puts the window back to when it returns to the Normal state.
        /// </summary>
        double leftprev = 0;
        double topprev = 0;

        bool proxySettingLoading = false;

        /// <summary>
        /// Change flags set to true by the update chain when it writes a new server, port, user
        /// name or password; nothing here resets them, so once set they stay true while the window
        /// is open.
        /// </summary>
        bool serverps = false;
        bool portps = false;
        bool usernameps=false;
        bool passwordps=false;

        #region Form Properties
        public ProxySettings()
        {
            InitializeComponent();
        }

        private void ProxySettings_StateChanged(object sender, EventArgs e)
        {
            // Only the return to Normal restores the position; minimizing or maximizing leaves
            // Left and Top as they are.
            if (WindowState == WindowState.Normal)
            {
                this.Left = leftprev;
            this.Top = topprev;
            }
        }

        private void ProxySettings_Loaded(object sender, RoutedEventArgs e)
        {
            ini = new IniFile("RPCSettings.ini");
            // Expected values are "0" (no proxy), "1" (auto-detect) and "2" (manual); any other
            // value, including a missing key, leaves the radio buttons as the XAML set them.
            string proxytype = ini.Read("proxytype", "Proxy Settings");

            //display radio button status based on proxy type
            if (proxytype == "0")
            {
                this.proxySettingLoading = true;
                noProxyradio.IsChecked = true;
                // The handler is called directly so the field states are applied even when the
                // radio was already checked and setting IsChecked raised no Checked event.
                noProxy_Checked(null, null);
            }
            else if (proxytype == "1")
            {
                this.proxySettingLoading = true;
                autoDetectradio.IsChecked = true;
                // This reads the registry and, if the system proxy is disabled, shows a message
                // box and switches the selection to manual.
                autodetectProxy_Checked(null, null);
            }
            else if (proxytype == "2")
            {
                this.proxySettingLoading = true;
                manualradio.IsChecked = true;
                manualProxy_Checked(null, null);
            }

            //display proxy server & port settings
            ProxySettings_ServerPortLoaded(null, null);

        }

        //Display Proxy IP,Port,Username,Password
        private void ProxySettings_ServerPortLoaded(object sender, RoutedEventArgs e)
        {
            //read ip,port,username and password
            string proxyIPAdress = ini.Read("proxyip", "Proxy Settings");

            if(proxyIPAdress!="" && noProxyradio.IsChecked==true)
            { proxySettingLoading = true; proxyServertxt.Text = ""; }
            else if (autoDetectradio.IsChecked != true)
            { proxySettingLoading = true; proxyServertxt.Text = proxyIPAdress; }

            string proxyPort = ini.Read("proxyport", "Proxy Settings");

            if(proxyPort!="" && noProxyradio.IsChecked==true)
            { proxySettingLoading = true; proxyPorttxt.Text = ""; }
            else if (autoDetectradio.IsChecked != true)
            { proxySettingLoading = true; proxyPorttxt.Text = proxyPort; }
            

            string userName = ini.Read("username", "Proxy Settings");

            // A stored user name ticks the password-required box before filling the field, so
            // credentials appear with the box ticked; this happens whatever mode is selected.
            if (userName != "")
            {
                proxySettingLoading = true;
                passwordRequiredchk.IsChecked = true;
                proxyUsernametxt.Text = userName;
            }

            string password = ini.Read("password", "Proxy Settings");
            // The password is handled on its own, so a stored password with an empty user name
            // still ticks the box.
            if (password != "")
            {
                proxySettingLoading = true;
                passwordRequiredchk.IsChecked = true;
                proxyPasswordtxt.Password = password;
            }

        }

        private void ProxySettings_Closed(object sender, EventArgs e)
        {
        }

        #region Form Focus ( to change icons and cursor)
        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so every Enter handler sets Hand
        /// and its Leave partner sets Arrow back; both skip the change while the window shows the
        /// Wait cursor.
        /// </summary>
        private void noProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void noProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void autoDetectProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }


        private void autoDetectProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void manualProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void manualProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void checkPassword_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void checkPassword_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void menu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void menu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void ProxySettingsCloseIcon_GotFocus(object sender, RoutedEventArgs e)
        {
            // The close icon shows its hover image while it has focus and its normal image again
            // on LostFocus.
            closeIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void ProxySettingsCloseIcon_LostFocus(object sender, RoutedEventArgs e)
        {
            closeIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void okButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void okButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void closeIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void closeIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        
        #endregion

        #region Message Box For Proxy Settings UI
        /// <summary>
        /// Proxy Settings UI Message Box
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="displayString"></param>
        /// <param name="displayType"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        public static bool ShowProxyMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            // displayType defaults to 1 and header to empty; the same values are passed both to
            // the constructor and to ShowHandlerDialog.
            RPCMessageBox RPCMessageBox = new RPCMessageBox(displayString, displayType, header);
            // Dims the parent to 70% opacity and blocks clicks on it while the message box is
            // shown; both are restored after ShowInWindow returns.
            parent.Opacity = 0.7;
            parent.IsHitTestVisible = false;
            RPCMessageBox.ShowInWindow(parent, RPCMessageBox, () => RPCMessageBox.ShowHandlerDialog(displayString, displayType, header));
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }
            // Always returns true, whatever the user does in the box.
            return true;
        }
        #endregion

        #region Proxy Settings Close
        //Save the proxy settings and close the form if they were changed
        private void ProxySettingsOK_Click(object sender, RoutedEventArgs e)
        {
            // UpdateProxyServer runs the whole save chain; its result is false when a required
            // server or port is empty, and the window then stays open with the error shown.
            if (UpdateProxyServer()) // proxy validation
            {
                if (serverps || portps || usernameps || passwordps)
                {
                    // Named event in the Global namespace, so other processes can open it by name;
                    // as a manual-reset event it stays signaled after Set until someone resets it.
                    EventWaitHandle ProxyServerModifiedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCProxyChangeMessageToHost");
                    ProxyServerModifiedEvent.Set();

                    SetProxyEvent();

                    this.Close();
                }
            }
            Console.WriteLine();
        }

        private void ProxySettingsClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without saving signals only the window event, not the proxy-change event
            // that OK sets.
            SetProxyEvent();
            this.Close();
        }

        private void SetProxyEvent()
        {
            // A separate global manual-reset event from the change event; it is set on both the OK
            // and the close path.
            EventWaitHandle _WRMProxyModified = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\_PROXYWINDOW_EVENT");
            _WRMProxyModified.Set();
        }
        #endregion

        #endregion

        #region Proxy Settings UI

        #region Proxy Settings UI events

        //disable proxy settings if no proxy is selected
        private void noProxy_Checked(object sender, RoutedEventArgs e)
        {
            // Forcing the radio on first makes the following block run even when the handler is
            // called directly from Loaded.
            noProxyradio.IsChecked = true;
            if (noProxyradio.IsChecked == true)
            {
                // Clearing the boxes here means the update chain later writes empty server, port,
                // user name and password values for this mode.
                proxyServertxt.Clear();
                proxyServer.Foreground = new SolidColorBrush(Colors.Gray);
                proxyPort.Foreground = new SolidColorBrush(Colors.Gray);
                proxyServertxt.IsEnabled = false;

                proxyPorttxt.Clear();
                proxyPorttxt.IsEnabled = false;

                // Unticking and disabling the credentials box keeps the user name and password
                // fields disabled, so the update chain takes its clear-and-write-empty path for
                // them.
                passwordRequiredchk.IsChecked = false;
                passwordRequiredchk.IsEnabled = false;
                passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Gray);

                proxyUsernametxt.Clear();
                proxyUsername.Foreground = new SolidColorBrush(Colors.Gray);
                proxyPasswordtxt.Clear();
                proxyPassword.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        //Display the Internet Explorer proxy if autodetect proxy is selected
        private void autodetectProxy_Checked(object sender, RoutedEventArgs e)
        {
            string objproxyServer = "";
            string objproxyport = "";
            if (autoDetectradio.IsChecked == true)
            {
                // The return value is ignored; if the registry yields nothing usable, both strings
                // stay empty and the boxes show empty text.
                GetProxyFromIE(ref objproxyServer, ref objproxyport);
                // Checked again because GetProxyFromIE may switch the selection to manual when the
                // system proxy is disabled, and the auto-detect settings must then not be applied.
                if (autoDetectradio.IsChecked == true)
                {
                    proxyServer.Foreground = new SolidColorBrush(Colors.Gray);
                    proxyPort.Foreground = new SolidColorBrush(Colors.Gray);
                    // Server and port stay read-only in this mode; the update chain writes
                    // whatever registry values they show.
                    proxyServertxt.IsEnabled = false;
                    proxyServertxt.Text = objproxyServer;
                    proxyPorttxt.IsEnabled = false;
                    proxyPorttxt.Text = objproxyport;

                    passwordRequiredchk.IsEnabled = true;
                    passwordRequiredchk.IsChecked = false;
                    passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Black);

                    // Called directly so the user name and password fields are cleared and
                    // disabled now, without waiting for an Unchecked event.
                    userPassrequired_Unchecked(null, null);
                }
            }
        }

        //Enable proxy settings if manual proxy is selected
        private void manualProxy_Checked(object sender, RoutedEventArgs e)
        {
            if (manualradio.IsChecked == true)
            {
                proxyServer.Foreground = new SolidColorBrush(Colors.Black);
                proxyServertxt.IsEnabled = true;
                proxyServertxt.Background = Brushes.White;

                proxyPort.Foreground = new SolidColorBrush(Colors.Black);
                proxyPorttxt.IsEnabled = true;
                proxyPorttxt.Background = Brushes.White;

                passwordRequiredchk.IsEnabled = true;
                passwordRequiredchk.IsChecked = false;
                passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Black);

                // Clears and disables the credentials first, then reloads the stored server, port
                // and credentials; a stored user name or password ticks the box again.
                userPassrequired_Unchecked(null, null);
                ProxySettings_ServerPortLoaded(null, null);
            }
        }

        //Enable Username and Password fields if password is required
        private void userPassrequired_Checked(object sender, RoutedEventArgs e)
        {
            // Only enables the fields; it never fills them, so values typed earlier were already
            // cleared by the Unchecked path.
            if (passwordRequiredchk.IsChecked == true)
            {
                proxyUsername.Foreground = new SolidColorBrush(Colors.Black);
                proxyPassword.Foreground = new SolidColorBrush(Colors.Black);
                proxyUsernametxt.IsEnabled = true;
                proxyUsernametxt.Background = Brushes.White;
                proxyPasswordtxt.IsEnabled = true;
                proxyPasswordtxt.Background = Brushes.White;
            }
        }

        //Disable Username and Password fields if no password is required
        private void userPassrequired_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the fields means unticking the box discards typed credentials, and the
            // update chain then writes them as empty.
            if (passwordRequiredchk.IsChecked == false)
            {
                proxyUsername.Foreground = new SolidColorBrush(Colors.Gray);
                proxyPassword.Foreground = new SolidColorBrush(Colors.Gray);

                proxyUsernametxt.Clear();
                proxyUsernametxt.IsEnabled = false;
                proxyPasswordtxt.Clear();
                proxyPasswordtxt.IsEnabled = false;
            }
        }

        //Allows only numbers and dots in proxy server
        private void NumberValidationServerPort(object sender, TextCompositionEventArgs e)
        {
            // Used as a PreviewTextInput handler: setting Handled rejects the typed text. For
            // example, "a" or "1:2" is blocked and "10.0" passes. Host names with letters cannot
            // be typed here.
            Regex regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);

            // Any typing in the box hides the server error that an earlier OK may have shown.
            if (proxyServertxt != null)
            {
                //to hide error which are displayed while typing text
                //in textboxes.
                errorServer.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        //Allows only numbers in proxy port
        private void NumberValidationProxyPort(object sender, TextCompositionEventArgs e)
        {
            // Digits only. For example, "8080" passes and "80a" is rejected; no range is checked
            // here.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

            if (proxyPorttxt != null)
            {
                //to hide errors which are displayed while typing text
                //in textboxes.
                errorPort.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region Proxy Settings Update
        //Update the proxy settings in ini file if user clicks ok button
        private bool UpdateProxySettings()
        {
            //Update proxy type in ini file
            if (noProxyradio.IsChecked == true)
            {
                // The mode is written only after the server and port passed their checks; if no
                // radio is checked, proxytype is left unchanged.
                ini.Write("proxytype", "0", "Proxy Settings");
            }
            else if (autoDetectradio.IsChecked == true)
            {
                ini.Write("proxytype", "1", "Proxy Settings");
            }
            else if (manualradio.IsChecked == true)
            {
                ini.Write("proxytype", "2", "Proxy Settings");
            }
            // The chain continues with the credentials; their result becomes the result of the
            // whole save.
            return UpdateProxyUsername();
        }


        //Update the proxy ip in ini file if user clicks ok button
        private bool UpdateProxyServer()
        {
            // An enabled but empty server box shows the server error, hides any port error and
            // stops the chain, so nothing further is written. It returns serverps, which is false
            // unless an earlier OK already set it.
            if (proxyServertxt.IsEnabled && String.IsNullOrEmpty(proxyServertxt.Text))
            {
                if (errorPort.Visibility == System.Windows.Visibility.Visible)
                {
                    errorPort.Visibility = System.Windows.Visibility.Collapsed;
                }
                errorServer.Visibility = System.Windows.Visibility.Visible;
                return serverps;
            }
            else if (proxyServertxt.IsEnabled == true && proxyServertxt.Text != null)
            {

                // proxyip is written and serverps set only when the box differs from the value
                // under RPC_INI_LOCAL_PROXYIP in RPC_INI_SEC_PROXY; otherwise the chain continues
                // without writing.
                if (ini.Read("RPC_INI_LOCAL_PROXYIP", "RPC_INI_SEC_PROXY") != proxyServertxt.Text)
                {
                    ini.Write("proxyip", proxyServertxt.Text, "Proxy Settings");
                    serverps = true;
                    return UpdateProxyPort();
                }
                else
                {
                    return UpdateProxyPort();
                }
            }

            // Reached when the box is disabled (no proxy or auto-detect): its current text (empty,
            // or the registry server) is written without setting serverps.
            ini.Write("proxyip", proxyServertxt.Text, "Proxy Settings");

            return UpdateProxyPort();
        }

        //Update the proxy port in ini file if user clicks ok button
        public bool UpdateProxyPort()
        {
            // Mirrors the server check: an empty enabled port box shows the port error, hides the
            // server error and ends the chain with portps.
            if (proxyPorttxt.IsEnabled && String.IsNullOrEmpty(proxyPorttxt.Text))
            {
                if (errorServer.Visibility == System.Windows.Visibility.Visible)
                {
                    errorServer.Visibility = System.Windows.Visibility.Collapsed;
                }
                errorPort.Visibility = System.Windows.Visibility.Visible;
                return portps;
            }
            if (proxyPorttxt.IsEnabled == true && proxyPorttxt.Text != null)
            {
                // proxyport is written and portps set only when the box differs from the value
                // under RPC_INI_LOCAL_PROXYPORT; either way the chain moves on to the mode.
                if (ini.Read("RPC_INI_LOCAL_PROXYPORT", "RPC_INI_SEC_PROXY") != proxyPorttxt.Text)
                {
                    ini.Write("proxyport", proxyPorttxt.Text, "Proxy Settings");
                    portps = true;
                    return UpdateProxySettings();
                }
                else
                {
                    return UpdateProxySettings();
                }
            }

            // A disabled port box (no proxy or auto-detect) writes its current text, empty or from
            // the registry, without setting portps.
            ini.Write("proxyport", proxyPorttxt.Text, "Proxy Settings");

            return UpdateProxySettings();
        }

        //Update the proxy username in ini file if user clicks ok button
        private bool UpdateProxyUsername()
        {
            // An enabled but empty user name is not written and does not stop the chain.
            if (proxyUsernametxt.IsEnabled == true && String.IsNullOrEmpty(proxyUsernametxt.Text))
            {
                return UpdateProxyPassword();
            }

            else if (proxyUsernametxt.IsEnabled == true && proxyUsernametxt.Text != null)
            {
                // The user name is written and usernameps set only when it differs from
                // RPC_INI_LOCAL_PROXYUNAME in RPC_INI_SEC_PROXY.
                if (ini.Read("RPC_INI_LOCAL_PROXYUNAME", "RPC_INI_SEC_PROXY") != proxyUsernametxt.Text)
                {
                    ini.Write("username", proxyUsernametxt.Text, "Proxy Settings");
                    usernameps = true;
                    return UpdateProxyPassword();
                }
                else
                {
                    return UpdateProxyPassword();
                }
            }
            // With the field disabled, the box is cleared and an empty user name is written, which
            // removes stored credentials once the box is unticked.
            proxyUsernametxt.Clear();
            ini.Write("username", proxyUsernametxt.Text, "Proxy Settings");

            return UpdateProxyPassword();
        }

        //Update the proxy password in ini file if user clicks ok button
        private bool UpdateProxyPassword()
        {
            // End of the chain: an enabled but empty password writes nothing and returns true, so
            // the save counts as successful.
            if (proxyPasswordtxt.IsEnabled == true && String.IsNullOrEmpty(proxyPasswordtxt.Password))
            {
                return passwordps = true;
            }
            else if (proxyPasswordtxt.IsEnabled == true && proxyPasswordtxt.Password != null)
            {
                // A changed password is written and returns true; an unchanged one returns the
                // previous passwordps, which can be false.
                if (ini.Read("RPC_INI_LOCAL_PROXYPWD", "RPC_INI_SEC_PROXY") != proxyPasswordtxt.Password)
                {
                    ini.Write("password", proxyPasswordtxt.Password, "Proxy Settings");
                    return passwordps = true;
                }
                else
                {
                    return passwordps;
                }
            }
            // With the field disabled, an empty password is written and true is returned; when no
            // proxy is selected, this path gives OK a true result after the earlier writes.
            proxyPasswordtxt.Clear();
            ini.Write("password", proxyPasswordtxt.Password, "Proxy Settings");

            return passwordps = true;
        }
        #endregion

        #region Proxy Settings Autodetect
        //Get the proxy server and port from the Internet Explorer settings
        //if proxy type is autodetect 
        public static object ReadFromRegistry(string strPredefinedKey, string strKeyName, string strValueName)
        {
            object objValue = null;
            RegistryKey objPredefinedKey = null;

            try
            {
                // Strips leading and trailing backslashes, so "\Software\X\" becomes "Software\X".
                char[] charsToTrim = { '\\' }; // used to trim off the '\\' from the key name or value name.
                strPredefinedKey = strPredefinedKey.Trim(charsToTrim);
                strKeyName = strKeyName.Trim(charsToTrim);
                strValueName = strValueName.Trim(charsToTrim);

                // Hive names match regardless of case through ToUpper; an unknown hive name
                // returns null before any key is opened.
                if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_USER")
                {
                    objPredefinedKey = Registry.CurrentUser;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_LOCAL_MACHINE")
                {
                    objPredefinedKey = Registry.LocalMachine;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CLASSES_ROOT")
                {
                    objPredefinedKey = Registry.ClassesRoot;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_USERS")
                {
                    objPredefinedKey = Registry.Users;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_CONFIG")
                {
                    objPredefinedKey = Registry.CurrentConfig;
                }
                else
                {
                    return null;
                }

                // OpenSubKey opens the key read-only and returns null when it does not exist; in
                // that case null is returned.
                RegistryKey objSubKey = objPredefinedKey.OpenSubKey(strKeyName);

                if (objSubKey != null)
                {
                    // GetValue returns null when the value name is absent, which callers use as
                    // the signal to try another hive.
                    objValue = objSubKey.GetValue(strValueName);
                    objSubKey.Close();
                    objSubKey = null;
                }

                if (objPredefinedKey != null)
                {
                    objPredefinedKey.Close();
                    objPredefinedKey = null;
                }

                return objValue;
            }
            catch (Exception exp)
            {
                if (objPredefinedKey != null)
                {
                    objPredefinedKey.Close();
                    objPredefinedKey = null;
                }
                return null;
            }
        }

        public bool GetProxyFromIE(ref string strIp, ref string strPort)
        {
            string proxytext = "";
            object objProperty = null;
            int index = 0;

            try
            {
                // The per-user setting is read first; the machine-wide value is read only when the
                // per-user one is absent.
                objProperty = ReadFromRegistry("HKEY_CURRENT_USER", "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable");

                if (objProperty == null)
                {
                    objProperty = ReadFromRegistry("HKEY_LOCAL_MACHINE", "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable");
                }

                if (objProperty != null)
                {
                    // The value is converted through its string form, so a non-numeric value
                    // throws and the catch below returns false.
                    if (Convert.ToInt32(objProperty.ToString()) == 0)
                    {
                        // A disabled system proxy shows a notice and switches to manual mode. It
                        // still returns true, and strIp and strPort are left unchanged.
                        ShowProxyMsgBox(this, " Internet proxy settings are currently disabled", 1, "CalvaBex");
                        manualradio.IsChecked = true;
                        manualProxy_Checked(new object(), new RoutedEventArgs());
                    }
                    else if (Convert.ToInt32(objProperty.ToString()) > 0)
                    {
                        objProperty = null;
                        // The server string uses the same per-user then machine-wide fallback as
                        // ProxyEnable; if it is missing in both hives, false is returned.
                        objProperty = ReadFromRegistry("HKEY_CURRENT_USER", "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");

                        if (objProperty == null)
                        {
                            objProperty = ReadFromRegistry("HKEY_LOCAL_MACHINE", "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
                            if (objProperty == null)
                            {
                                return false;
                            }
                        }

                        proxytext = objProperty.ToString();

                        if (proxytext.Trim() == "")
                        {
                            return false;
                        }

                        // Only a plain host:port string is parsed. Text containing "http", or
                        // without a colon, leaves strIp and strPort unchanged and still returns
                        // true.
                        if (!proxytext.Contains("http"))
                        {
                            if (proxytext.Contains(":"))
                            {
                                index = proxytext.IndexOf(":");
                                strIp = proxytext.Substring(0, index);
                                strPort = proxytext.Substring(index + 1, proxytext.Length - index - 1);
                            }
                        }
                    }
                }
                else
                {
                    // No ProxyEnable value in either hive gives false; a negative value passes
                    // neither branch above and gives true.
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #endregion
    }

}
