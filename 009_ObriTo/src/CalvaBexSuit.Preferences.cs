/*
 * Holds the preference screen, the Wake-on-LAN setup, the feedback form and some system-info
 * helpers of one window class. Preferences_Loaded reads each setting from an INI file through the
 * shared ini field and puts it into a checkbox, text box or combo box. The matching Checked,
 * Unchecked, TextChanged or SelectionChanged handler then writes user changes back. The
 * PreferenceLoading flag tells the two kinds of change apart: it is raised just before each
 * assignment made from code, and the handler that fires skips its write and lowers the flag again.
 * The feedback form checks its fields before sending, and the last three methods return the
 * service status, the OS name and the processor names as strings.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using System.ComponentModel;
using Microsoft.Win32;
using System.ServiceProcess;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for CalvaBexSuit.xaml
    /// </summary>
    /// <remarks> XAML interaction logic for preference window</remarks>
    public partial class CalvaBexSuit : Window, INotifyPropertyChanged
    {
        #region Preference Window of RPC Suite

        /// <summary>
        /// Must run before the user can touch the controls, because it creates the ini object that
        /// the handlers below read or write. A setting missing from the file leaves its control as
        /// the XAML set it, except where this method picks a default.
        /// </summary>
        private void Preferences_Loaded()
        {
            // Later Read and Write calls in this class go through this instance, so the handlers
            // write to whatever file is opened here.
            ini = new IniFile("RPCSettings.ini");

            // Only the exact string "1" checks the box. "0", an empty value or any other text
            // leaves it as the XAML set it.
            string removeWallpaperValue = ini.Read("RemoveWallpaper", "General Settings");
            if (removeWallpaperValue == "1")
            {
                // Raising the flag first makes removeWPCheck_Checked skip UpdateWallpaperRemoval,
                // so loading a stored value does not write it back. That handler lowers the flag
                // after use.
                this.PreferenceLoading = true;
                removeWPCheck.IsChecked = true;
            }

            string disableAeroValue = ini.Read("DisableAero", "General Settings");
            if (disableAeroValue == "1")
            {
                this.PreferenceLoading = true;
                aeroCheck.IsChecked = true;
            }

            string inactivityTextValue = ini.Read("Inactivity", "General Settings");
            // An empty value means the key gave nothing, so 25 is shown instead. The TextChanged
            // handler sees the raised flag and does not save that default to the file.
            if (inactivityTextValue != "")
            {
                this.PreferenceLoading = true;
                inactivityTextBox.Text = inactivityTextValue;
            }
            else
            {
                this.PreferenceLoading = true;
                inactivityTextBox.Text = "25";
            }



            string fontSmoothValue = ini.Read("FontSmothing", "General Settings");

            if (fontSmoothValue == "1")
            {
                this.PreferenceLoading = true;
                checkBoxFont.IsChecked = true;
            }

            string connectViaRDPValue = ini.Read("ConnectViaRDP", "General Settings");
            // Unlike most boxes here, this one defaults to checked. An empty value or "1" checks
            // it, "0" unchecks it, and any other text leaves the XAML state.
            if (connectViaRDPValue == "1" || connectViaRDPValue == "")
            {
                this.PreferenceLoading = true;
                ConnectViaRDP.IsChecked = true;
            }
            else if (connectViaRDPValue == "0")
            {
                this.PreferenceLoading = true;
                ConnectViaRDP.IsChecked = false;
            }



            // This key is read from Network Settings, not General Settings. Only "1" and "0"
            // change the box; other values leave its XAML state untouched.
            string enableLanValue = ini.Read("EnableLan", "Network Settings");
            if (enableLanValue == "1")
            {
                this.PreferenceLoading = true;
                enableLanCombo.IsChecked = true;
            }
            else if (enableLanValue == "0")
            {
                this.PreferenceLoading = true;
                enableLanCombo.IsChecked = false;
            }


            // DoWork runs on its own thread while loading goes on. Nothing here waits for it or
            // reads its outcome.
            var enableAutoUpdateThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoWork));
            enableAutoUpdateThread.Start();

            // Hardware acceleration is loaded only on Windows 7 or later; on older systems the box
            // keeps its XAML state. Here any value but "0", including a missing key, checks the
            // box.
            if (App.IsWindows7orAbove)
            {

                string HWAcclrValue = ini.Read("HostHW", "Advanced Settings");
                if (HWAcclrValue == "0")
                {
                    this.PreferenceLoading = true;
                    HWAcclr.IsChecked = false;
                }
                else
                {
                    this.PreferenceLoading = true;
                    HWAcclr.IsChecked = true;
                }
            }

            string RememberKeyValue = ini.Read("RememberKey", "Advanced Settings");
            if (RememberKeyValue == "1")
            {
                this.PreferenceLoading = true;
                RemberHostKey.IsChecked = true;
            }


            // A key must be read from the same section its handlers write to. PreventSleep is read
            // from General Settings, the section Hibernate_Checked and Hibernate_Unchecked write
            // to.
            string HibernateCheckValue = ini.Read("PreventSleep", "General Settings");
            if (HibernateCheckValue == "1")
            {
                this.PreferenceLoading = true;
                Hibernate.IsChecked = true;
            }

            // Both branches assign a value, so the box ends up matching the file, and anything but
            // "1" counts as off.
            string LockOnSessionEndValue = ini.Read("OnCloseLock", "Advanced Settings");
            if (LockOnSessionEndValue == "1")
            {
                this.PreferenceLoading = true;
                LockOnSessionEnd.IsChecked = true;
            }
            else
            {
                this.PreferenceLoading = true;
                LockOnSessionEnd.IsChecked = false;
            }

            string RemoteSoundValue = ini.Read("ReceiveSound", "General Settings");

            string ShowNotificationsValue = ini.Read("Notify", "General Settings");
            if (ShowNotificationsValue == "1")
            {
                this.PreferenceLoading = true;
                ShowNotifications.IsChecked = true;
            }


            // Trim removes padding around the value. Anything except "0", including an empty
            // value, checks the box, so key combinations are on by default.
            string KeyboardComboValue = ini.Read("KeyC", "General Settings").Trim();
            if (KeyboardComboValue != "0")
            {
                this.PreferenceLoading = true;
                KeyCombination.IsChecked = true;
            }

            // Uses the same default-on rule as KeyC: only an explicit "0" leaves automatic updates
            // unchecked.
            string autoUpdateValue = ini.Read("AutoUpdate", "Advanced Settings").Trim();
            if (autoUpdateValue != "0")
            {
                this.PreferenceLoading = true;
                enableAutoUpdate.IsChecked = true;
            }

            // Index 0 means auto, 1 means quality and 2 means speed, the same mapping
            // QualityComboBox_SelectionChanged writes back. For example, a stored " speed " trims
            // to "speed" and selects index 2, while an unknown word falls back to index 0.
            string QualityComboValue = ini.Read("SelectedQuality", "General Settings");
            if (QualityComboValue.Trim() == "quality")
            {
                this.PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 1;
            }
            else if (QualityComboValue.Trim() == "speed")
            {
                this.PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 2;
            }
            else
            {
                this.PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 0;
            }

            // The section searched is itself read from the file: the Username key under
            // DesktopIconClick names it. If WOLMID and WOL are both blank in that section, the
            // button reads Configure; otherwise it reads Edit.
            if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim())
                && string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                this.ConfigureForWOL.Content = "Configure";
            }
            else
            {
                this.ConfigureForWOL.Content = "Edit";
            }
            // A handler fires only when a control's state actually changes. If an assignment above
            // left a control as it was, the flag would stay raised into the user's first change,
            // so it is cleared here.
            PreferenceLoading = false;
            this.BackFromPreference.Focus();
        }

        /// <summary>
        /// Each paired Checked and Unchecked handler in this region follows one pattern: act only
        /// if the change came from the user, then lower the flag. Both directions call the same
        /// parameterless Update method, so the new state is not passed to it.
        /// </summary>
        private void removeWPCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateWallpaperRemoval();
            }
            // The flag is lowered whether or not the update ran, so one raise suppresses exactly
            // one handler call.
            PreferenceLoading = false;
        }

        private void removeWPCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateWallpaperRemoval();
            }
            PreferenceLoading = false;
        }

        private void aeroCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateDisableAero();
            }
            PreferenceLoading = false;
        }

        private void aeroCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateDisableAero();
            }
            PreferenceLoading = false;
        }

        private void checkBoxFont_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }

        private void checkBoxFont_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// User toggles of the LAN box are saved through UpdateLANEnable. Loading reads the value
        /// from Network Settings.
        /// </summary>
        private void enableLanCombo_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateLANEnable();
            }
            PreferenceLoading = false;
        }

        private void enableLanCombo_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateLANEnable();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Loading sets this box only on Windows 7 or later, but a user toggle calls UpdateHWAcclr
        /// on any system.
        /// </summary>
        private void HWAcclr_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        private void HWAcclr_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Preferences_Loaded never assigns TB or SetCursor. Changes to them are saved through
        /// UpdateToolBar and UpdateSetCursor.
        /// </summary>
        private void TB_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void TB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void SetCursor_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;
        }

        private void SetCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// RememberKey is read from Advanced Settings, and loading checks the box only for "1".
        /// User toggles go through UpdateRememberKey.
        /// </summary>
        private void RemberHostKey_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        private void RemberHostKey_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Blank or whitespace-only text is not passed on, so clearing the box saves nothing from
        /// this handler. Any non-blank text, numeric or not, goes to UpdateInactivityTimeout.
        /// </summary>
        private void inactivityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                if (inactivityTextBox.Text.Trim() != "")
                    UpdateInactivityTimeout();

            }
            PreferenceLoading = false;
        }

        private void enableAutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        private void enableAutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// These two handlers ignore PreferenceLoading and write on every change, including a
        /// change made from code.
        /// </summary>
        private void Rememberme_Checked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "1", "General Settings");
        }

        private void Rememberme_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "0", "General Settings");
        }

        /// <summary>
        /// Writes the word that matches the new index: 0 gives auto, 1 gives quality and 2 gives
        /// speed. Any other index, such as -1 when the selection is cleared, writes nothing but
        /// still lowers the flag.
        /// </summary>
        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                if (QualityComboBox.SelectedIndex == 0)
                {
                    ini.Write("SelectedQuality", "auto", "General Settings");
                }
                else if (QualityComboBox.SelectedIndex == 1)
                {
                    ini.Write("SelectedQuality", "quality", "General Settings");
                }
                else if (QualityComboBox.SelectedIndex == 2)
                {
                    ini.Write("SelectedQuality", "speed", "General Settings");
                }
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// PreferenceSaveClick runs before GeneralRefreshForXaml. This happens on any mouse button
        /// press over the back image, not only a left click.
        /// </summary>
        private void BackFromPreference_MouseDown(object sender, MouseButtonEventArgs e)
        {

            this.PreferenceSaveClick();
            this.GeneralRefreshForXaml();
        }

        private void BackFromPreference_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor is not forced while the window's own cursor is the wait cursor, so
            // hovering during a busy step keeps the wait indication.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // Each hover builds a new BitmapImage from the relative resource path, and leaving
            // swaps back to the plain image the same way.
            this.BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));
        }

        private void BackFromPreference_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            this.BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Sleep prevention is stored directly as "1" or "0" under PreventSleep, the key
        /// Preferences_Loaded reads. No Update method is involved.
        /// </summary>
        private void Hibernate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("PreventSleep", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void Hibernate_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("PreventSleep", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Loading assigns this box in either branch, and the flag makes whichever handler fires
        /// then skip UpdateLockOnSessionEnd.
        /// </summary>
        private void LockOnSessionEnd_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        private void LockOnSessionEnd_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        private void RemoteSound_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("ReceiveSound", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void RemoteSound_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("ReceiveSound", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Notify is stored as "1" or "0". On load only "1" checks the box, so a missing key means
        /// notifications are off.
        /// </summary>
        private void ShowNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("Notify", "1", "General Settings");
            }
            PreferenceLoading = false;

        }

        private void ShowNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("Notify", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// KeyC is written as "1" or "0". On load any value but "0" counts as checked, so a stored
        /// "1" comes back checked.
        /// </summary>
        private void KeyCombination_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("KeyC", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void KeyCombination_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading == false)
            {
                ini.Write("KeyC", "0", "General Settings");
            }
            PreferenceLoading = false;
        }


        #endregion

        /// <summary>
        /// Wake-on-LAN is offered only when ServiceType is "2" or "3" and ServiceStarted is "1".
        /// For example, a ServiceType of "1" or a ServiceStarted of "0" leads to the else branch,
        /// which unchecks the box and shows a message.
        /// </summary>
        private void WakeOnLan_Checked(object sender, RoutedEventArgs e)
        {
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                WakeOnLAN wakeOnLanConfig = new WakeOnLAN();
                if (null != wakeOnLanConfig)
                {
                    wakeOnLanConfig.Margin = Margin;
                    // The two DisableEnableControl calls bracket ShowWakeOnLan, so the window's
                    // controls stay disabled until that call returns.
                    DisableEnableControl(false);
                    WakeOnLAN.ShowWakeOnLan();
                    DisableEnableControl(true);
                    Opacity = 1;
                    // App._result is read after the dialog. When it is false, the box is unchecked
                    // from code, and ignoreUncheck stops WakeOnLan_Unchecked from clearing the
                    // stored WOLMID.
                    if (!App._result)
                    {
                        ignoreUncheck = true;
                        this.WakeOnLan.IsChecked = false;
                    }
                }
            }
            else
            {
                // The flag is raised before the uncheck so the handler that fires does not erase
                // WOLMID.
                ignoreUncheck = true;
                WakeOnLan.IsChecked = false;
                DisableEnableControl(false);
                RPCMessageBox.ShowHandlerDialog("Configure this computer to enable Wake-on-LAN", 1, "");
                DisableEnableControl(true);
            }
        }

        private void WakeOnLan_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only an uncheck not marked by ignoreUncheck clears WOLMID, by writing an empty
            // string to it in the RegSettings section.
            if (!ignoreUncheck)
            {
                ini.Write("WOLMID", "", "RegSettings");
            }
            // The flag covers one uncheck from code only.
            ignoreUncheck = false;
        }

        /// <summary>
        /// Uses the same service check as WakeOnLan_Checked but never touches the checkbox. After
        /// the dialog it recomputes the button label with the WOLMID and WOL rule
        /// Preferences_Loaded uses, so the label can switch between Configure and Edit.
        /// </summary>
        private void ConfigureForWOL_Click(object sender, RoutedEventArgs e)
        {
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                WakeOnLAN wakeOnLanConfig = new WakeOnLAN();
                if (null != wakeOnLanConfig)
                {
                    wakeOnLanConfig.Margin = Margin;
                    DisableEnableControl(false);
                    WakeOnLAN.ShowWakeOnLan();
                    DisableEnableControl(true);
                    Opacity = 1;
                    if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim())
                        && string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
                    {
                        this.ConfigureForWOL.Content = "Configure";
                    }
                    else
                    {
                        this.ConfigureForWOL.Content = "Edit";
                    }
                }
            }
            else
            {
                DisableEnableControl(false);
                RPCMessageBox.ShowHandlerDialog("Configure this computer to enable/edit Wake-on-LAN", 1, "");
                DisableEnableControl(true);
            }

        }

        #region FrontPage Query or Problem Description

        /// <summary>
        /// Each of these setters raises PropertyChanged with its own property name, so bound
        /// controls refresh. The event fires on every assignment, even when the value is unchanged.
        /// </summary>
        public string FbUsernameText
        {
            get { return this._fbUsernameText; }
            set
            {
                this._fbUsernameText = value;
                this.OnPropertyChanged("FbUsernameText");
            }
        }

        public string FbContactNoText
        {
            get { return this._fbContactNoText; }
            set
            {
                this._fbContactNoText = value;
                this.OnPropertyChanged("FbContactNoText");
            }
        }

        public string FbMsgText
        {
            get { return this._fbMsgText; }
            set
            {
                this._fbMsgText = value;
                this.OnPropertyChanged("FbMsgText");
            }
        }

        /// <summary>
        /// Typing in the email field clears any earlier validation message set by fbSend_Click.
        /// </summary>
        private void fbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ErrorLabel.Text = "";
        }

        /// <summary>
        /// Each companion element is shown on focus only if its field already has text, and hidden
        /// again here when focus leaves.
        /// </summary>
        private void fbUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            this.fbUsername1.Visibility = Visibility.Hidden;
        }

        private void fbContactNo_LostFocus(object sender, RoutedEventArgs e)
        {
            this.fbContactNo1.Visibility = Visibility.Hidden;
        }

        private void fbMsg_LostFocus(object sender, RoutedEventArgs e)
        {
            this.fbMsg1.Visibility = Visibility.Hidden;
        }

        private void fbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.fbUsername.Text != "")
                this.fbUsername1.Visibility = Visibility.Visible;
        }

        private void fbContactNo_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.fbContactNo.Text != "")
                this.fbContactNo1.Visibility = Visibility.Visible;
        }

        private void fbMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.fbMsg.Text != "")
                this.fbMsg1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Checks stop at the first failure, in this order: empty email, empty message, then an
        /// email rejected by IsEmailAddress. Each failure sets ErrorLabel and returns without
        /// sending. The contact number is not checked.
        /// </summary>
        private void fbSend_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(fbUsername.Text))
            {
                this.ErrorLabel.Text = "Enter the email address";
                return;
            }

            if (string.IsNullOrEmpty(fbMsg.Text))
            {
                this.ErrorLabel.Text = "Message field cannot be empty";
                return;
            }

            if (!(IsEmailAddress(fbUsername.Text)))
            {
                this.ErrorLabel.Text = "Incorrect email address";
                return;
            }

            // The click handler calls SendFeedbackMail directly, so the wait cursor stays forced
            // until it returns. The arrow is then restored before the refresh.
            Mouse.OverrideCursor = Cursors.Wait;
            this.SendFeedbackMail(1);

            Mouse.OverrideCursor = Cursors.Arrow;
            this.GeneralRefreshForXaml();
        }

        #endregion

        #region Version 3 related code

        // Method returns the service status
        private string CheckRPCServiceStatus()
        {
            try
            {
                // Reads the status of the service named RPCService on the local machine and maps
                // it to a display word, such as StartPending to "Starting". ContinuePending and
                // PausePending fall to the default, "Status Changing".
                ServiceController controller = new ServiceController("RPCService");
                switch (controller.Status)
                {
                    case ServiceControllerStatus.Running: { return "Running"; }
                    case ServiceControllerStatus.Stopped: { return "Stopped"; }
                    case ServiceControllerStatus.Paused: { return "Paused"; }
                    case ServiceControllerStatus.StopPending: { return "Stopping"; }
                    case ServiceControllerStatus.StartPending: { return "Starting"; }
                    default: { return "Status Changing"; }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as no service of that name being installed, is logged and
                // reported as "UNKNOWN" rather than thrown.
                RPCSuiteLog.WriteLogFile("Exception fetching Service status: " + ex.Message);
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Builds a readable Windows name from the major and minor version plus the product type.
        /// For example, version 6.1 with a server product type gives "Windows Server 2008 R2", and
        /// without it gives "Windows 7".
        /// </summary>
        private string GetCustomOSName()
        {
            string fullOSName = Environment.OSVersion.ToString();
            try
            {
                // Server editions are told apart by the product type Windows reports.
                OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                // GetVersionEx needs dwOSVersionInfoSize set to the structure's size before the
                // call in order to fill the extended fields, such as wProductType.
                osVersionInfo.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                GetVersionEx(ref osVersionInfo);
                // Only a product type equal to VER_NT_SERVER selects a server name; every other
                // value selects the client name.
                bool server = osVersionInfo.wProductType == VER_NT_SERVER;
                // Major versions 5 and 6 are split further by minor version. A major or minor
                // value not handled here, such as 6.4, keeps the Environment.OSVersion text set at
                // the start.
                switch (Environment.OSVersion.Version.Major)
                {
                    case 3:
                        fullOSName = "Windows NT 3.51";
                        break;
                    case 4:
                        fullOSName = "Windows NT 4.0";
                        break;
                    case 5:
                        if (Environment.OSVersion.Version.Minor == 0)
                        {
                            fullOSName = "Windows 2000";
                        }
                        else if (Environment.OSVersion.Version.Minor == 1)
                        {
                            fullOSName = "Windows XP";
                        }
                        else if (Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                if (server)
                                {
                                    fullOSName = "Windows Server 2003";
                                }
                                else
                                {
                                    fullOSName = "Windows XP";
                                }
                            }
                            catch (Exception)
                            {
                                fullOSName = "Windows XP";
                            }
                        }
                        break;
                    case 6:
                        if (Environment.OSVersion.Version.Minor == 0)
                        {
                            try
                            {
                                if (server)
                                {
                                    fullOSName = "Windows Server 2008";
                                }
                                else
                                {
                                    fullOSName = "Windows Vista";
                                }
                            }
                            catch (Exception)
                            {
                                fullOSName = "Windows Vista";
                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 1)
                        {
                            try
                            {
                                if (server)
                                {
                                    fullOSName = "Windows Server 2008 R2";
                                }
                                else
                                {
                                    fullOSName = "Windows 7";
                                }
                            }
                            catch (Exception)
                            {
                                fullOSName = "Windows 7";

                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                if (server)
                                {
                                    fullOSName = "Windows Server 2012";
                                }
                                else
                                {
                                    fullOSName = "Windows 8";
                                }
                            }
                            catch (Exception)
                            {
                                fullOSName = "Windows 8";
                            }
                        }
                        else if (Environment.OSVersion.Version.Minor == 3)
                        {
                            try
                            {
                                if (server)
                                {
                                    fullOSName = "Windows Server 2012 R2";
                                }
                                else
                                {
                                    fullOSName = "Windows 8.1";
                                }
                            }
                            catch (Exception)
                            {
                                fullOSName = "Windows 8.1";
                            }
                        }
                        break;
                    // Major version 10 ignores the minor and build numbers, so every version 10
                    // system maps to "Windows 10" or "Windows Server 2016".
                    case 10:
                        try
                        {
                            if (server)
                            {
                                fullOSName = "Windows Server 2016";
                            }
                            else
                            {
                                fullOSName = "Windows 10";
                            }
                        }
                        catch (Exception)
                        {
                            fullOSName = "Windows 10";
                        }
                        break;
                }

            }
            catch (Exception)
            {
                // Any exception from the native call or the structure setup falls back to the
                // plain Environment.OSVersion text.
                fullOSName = Environment.OSVersion.ToString();
            }
            return fullOSName;
        }

        // Method returns the proccessor detail
        private string GetProcessorDetail()
        {
            // The empty string is both the starting value and what the caller gets if the query
            // fails before any row is read.
            string returnString = string.Empty;
            try
            {
                string Host = "localhost";
                // Connects to the local root\CIMV2 namespace and asks only for the Name column of
                // Win32_Processor, which returns one row per processor object.
                ManagementScope theScope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", Host), null);
                theScope.Connect();
                ObjectQuery theQuery = new ObjectQuery("SELECT Name FROM Win32_Processor");
                ManagementObjectSearcher theSearcher = new ManagementObjectSearcher(theScope, theQuery);
                foreach (ManagementObject theObject in theSearcher.Get())
                {
                    // The first name starts the string and later names are added on new lines. For
                    // example, two processors give the first name, a line break, then the second
                    // name.
                    if (string.IsNullOrEmpty(returnString.Trim()))
                    {
                        returnString = theObject["Name"].ToString();
                    }
                    else
                    {
                        returnString = returnString + Environment.NewLine + theObject["Name"].ToString();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their message and stack trace, and any names collected
                // before the failure are still returned.
                RPCSuiteLog.WriteLogFile(string.Format("Exception {0} Trace {1}", ex.Message,ex.StackTrace));
            }
            return returnString;
        }
        #endregion
    }
}
