/*
 * A WPF control that prompts, in place, to set, change or remove a personal key for one host, and
 * keeps a per-user host list in HostDescriptions.xml. ShowPersonalKey picks the panel from the
 * type code and then blocks, pumping the dispatcher, until a button handler stores App._result and
 * calls HidePersonalKey; the caller gets that result back. On a valid new key, the set path
 * Base64-encodes it into the ini file, the change path only fills NewHostKey, and remove puts
 * "RMV" there. The static XML helpers rebuild the current user's element in HostDescriptions.xml
 * and copy every other user's element across unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for PersonalKey.xaml
    /// </summary>
    public partial class PersonalKey : UserControl
    {
        /// <summary>
        /// Shared by every instance; AddToHostDescriptionXML locks on it so that two updates cannot
        /// interleave their read and rewrite of the XML file.
        /// </summary>
        public static readonly object _lockObject = new object();
        /// <summary>
        /// Filled in for whoever opened the dialog to read after ShowPersonalKey returns: the
        /// trimmed new key from Set or Change, or "RMV" after a confirmed removal.
        /// </summary>
        public string NewHostKey = String.Empty;
        /// <summary>
        /// The title as shown, which may be cut short.
        /// </summary>
        string HD = String.Empty;
        RPCMessageBox msgBox;
        /// <summary>
        /// The set path writes the Base64 form of the new key through this.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Cleared by ShowPersonalKey and set by HidePersonalKey; it is the only exit from the wait
        /// loop other than dispatcher shutdown.
        /// </summary>
        bool _hideRequest = false;
        UIElement _parent = null;
        public PersonalKey()
        {
            InitializeComponent();
            // Stays hidden until ShowPersonalKey makes it visible.
            Visibility = Visibility.Hidden;
        }

        public void SetParent(UIElement parent)
        {
            this._parent = parent;           
        }

        /// <summary>
        /// Names the values of the int type code; only SetPKey is compared by name, and the code 2
        /// is tested as a literal.
        /// </summary>
        private enum DisplayType
        {
            SetPKey = 0,
            EditPKey = 1 
        }
          
        /// <summary>
        /// Blocks on the UI thread until a handler hides the control. Type 0 shows only the set
        /// panel. Type 2 for a user who is not super admin shows the edit panel with Cancel and
        /// without Remove. Any other value, or 2 for a super admin, shows Remove, hides Cancel and
        /// moves ChangeButton. It returns App._result, which Set, Change and confirmed Remove make
        /// true and Exit and Cancel make false.
        /// </summary>
        public bool ShowPersonalKey(int type,string hostDescription)
        {
            PersonalKey pKey = new PersonalKey(type, hostDescription);
           
            // Titles longer than 20 characters are cut and marked. A 25-character description
            // shows its first 20 characters plus "..." (23 in all), with the full text in the
            // tooltip. A 20-character one is shown unchanged.
            if (hostDescription.Length > 20)
            {
                string shortDescription = hostDescription.Substring(0, 20);
                shortDescription = shortDescription + "...";
                HD = PersonalKeyTitle.Text = shortDescription;
                PersonalKeyTitle.ToolTip = hostDescription;
            }
            else
            {
                HD = PersonalKeyTitle.Text = hostDescription;
            }

            if (type == (int)DisplayType.SetPKey)
            {                
                EditRemovePersonalKey.Visibility = Visibility.Collapsed;
                NewHKey.Focus();
                SetButton.IsDefault = true;
            }
            else if (type == 2 && !App.IsSuperAdmin)
            {
                EditRemovePersonalKey.Visibility = Visibility.Visible;
                RemoveButton.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Visible;
                ChangeButton.Visibility = Visibility.Visible;
                NewChangeHKey.Focus();
                ChangeButton.IsDefault = true;
            }
            else
            {
                EditRemovePersonalKey.Visibility = Visibility.Visible;
                RemoveButton.Visibility = Visibility.Visible;
                CancelButton.Visibility = Visibility.Collapsed;
                ChangeButton.Margin = new Thickness(0, 0, 21, 24);
                NewChangeHKey.Focus();
                ChangeButton.IsDefault = true;
            }

            Visibility = Visibility.Visible;
            _hideRequest = false;
            // A nested wait. Each pass pushes an empty delegate at Background priority, so Invoke
            // returns only once the queued input and rendering work ahead of it has run, and the
            // buttons stay live. The 20 ms sleep keeps the loop from spinning hard.
            while (!_hideRequest)
            {
                // Without this check the loop would never end once the application shuts down,
                // because no handler would ever set _hideRequest.
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                    break;
                this.Dispatcher.Invoke(DispatcherPriority.Background,
                    new ThreadStart(delegate { }));
                Thread.Sleep(20);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            if (this != null)
            {
                this.Opacity = 1;
                this.IsHitTestVisible = true;
            }            
            // If the loop ended because of shutdown, this is whatever value App._result last held.
            return App._result;
        }

        /// <summary>
        /// Ends the wait in ShowPersonalKey on its next pass and hides the control.
        /// </summary>
        void HidePersonalKey()
        {
            _hideRequest = true;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets up the same title and panels as ShowPersonalKey, but it does not shift
        /// ChangeButton, does not make the control visible and does not wait.
        /// </summary>
        public PersonalKey(int type, string hostDescription)
        {
            InitializeComponent();

            if (hostDescription.Length > 20)
            {
                string shortDescription = hostDescription.Substring(0, 20);
                shortDescription = shortDescription + "...";
                HD = PersonalKeyTitle.Text = shortDescription;
                PersonalKeyTitle.ToolTip = hostDescription;
            }
            else
            {
                HD = PersonalKeyTitle.Text = hostDescription;
            }

            if (type == (int)DisplayType.SetPKey)
            {
                EditRemovePersonalKey.Visibility = Visibility.Collapsed;
                NewHKey.Focus();
                SetButton.IsDefault = true;
            }
            else if (type == 2 && !App.IsSuperAdmin)
            {
                EditRemovePersonalKey.Visibility = Visibility.Visible;
                RemoveButton.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Visible;
                ChangeButton.Visibility = Visibility.Visible;
                NewChangeHKey.Focus();
                ChangeButton.IsDefault = true;
            }
            else
            {
                EditRemovePersonalKey.Visibility = Visibility.Visible;
                RemoveButton.Visibility = Visibility.Visible;
                CancelButton.Visibility = Visibility.Collapsed;
                NewChangeHKey.Focus();
                ChangeButton.IsDefault = true;
            }
        }

        /// <summary>
        /// When Password is Changed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.Error.Text = "";
            // Only the upper bound is flagged while typing. The four-character minimum is checked
            // when the key is submitted, so a partial entry raises no error.
            if (this.NewHKey.Password.Trim().Length > 15)
            {
                this.NewHKey.Focus();
                this.Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }
        }

        /// <summary>
        /// To check all the validations on personal key setup before closing the window 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in a fixed order and stop at the first failure, focusing the box that
            // failed. The length check uses the trimmed text, so "  ab  " fails on length (2)
            // before the space check is reached. "  abcd  " passes on length (4) and then fails on
            // the space check.
            this.Error.Text = "";
            if (string.IsNullOrEmpty(NewHKey.Password.Trim()))
            {
                this.NewHKey.Focus();
                this.Error.Text = "Enter valid Personal Key";
                return;
            }
            if (this.NewHKey.Password.Trim() == "0000")
            {
                this.NewHKey.Focus();
                this.Error.Text = "0000 is not a valid Key. Enter valid Personal Key";
                return;
            }
            if (NewHKey.Password.Trim().Length < 4 || NewHKey.Password.Trim().Length > 15)
            {
                this.NewHKey.Focus();
                this.Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
                return;
            }

            if (this.NewHKey.Password.StartsWith(" ") || this.NewHKey.Password.EndsWith(" "))
            {
                this.NewHKey.Focus();
                this.Error.Text = "Key shouldn't start or end with space";
                return;
            }

            // The comparison is ordinal and uses the untrimmed text, so the confirmation must
            // match exactly.
            if (!(this.NewHKey.Password.Equals(this.ConfirmNewHKey.Password)))
            {
                this.ConfirmNewHKey.Focus();
                this.Error.Text = "Key does not match. Try again.";
                return;
            }

            NewHostKey = NewHKey.Password.Trim();
            string encKey = string.Empty;
            // The key is stored as Base64, not as the typed text.
            EncryptPasswords(NewHostKey, ref encKey);
            // The encoded key goes into RPCSettings.ini under the names "Access Password" and
            // "RegSettings".
            ini.Write("Access Password", encKey, "RegSettings");

            this.Error.Text = string.Empty;
            App._result = true;
            HidePersonalKey();
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as single-line Base64; for example "abcd" becomes "YWJjZA==".
        /// The encoding can be reversed.
        /// </summary>
        private void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(encbuff, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Rebuilds the current user's list of entries in "hostname|encodedKey" form and hands it
        /// to WriteHostDescriptionsXML. A matching host gets the new key, or is dropped when
        /// Password is null or empty. Other hosts are kept only if they have a non-empty Hostkey. A
        /// new host is appended if a password was given.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            lock (_lockObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<string> HDL = new List<string>();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        // Assumes the document root is CalvaBex; the first match is used as the
                        // parent of the per-user elements.
                        XmlNodeList NodeList = doc.SelectNodes("/CalvaBex");
                        XmlNode node = NodeList[0];
                        string username = ini.Read("Username", "DesktopIconClick");
                        string uname = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                        // below replace added to remove = symbol in base64 string.
                        uname = XmlConvert.EncodeName(uname);
                        // The user element is named after the encoded username, because Base64 can
                        // hold characters, such as '=' padding, that an XML element name cannot.
                        XmlNode nd = node.SelectSingleNode(uname);
                        bool isFound = false;
                        if (nd != null)
                        {
                            if (nd.HasChildNodes)
                            {
                                foreach (XmlNode item in nd.ChildNodes)
                                {
                                    // Children that do not have exactly two attributes are left
                                    // out of the rebuilt list, so they disappear on rewrite.
                                    if (item.Attributes.Count == 2)
                                    {
                                        string value = string.Empty;
                                        // The host names are compared ordinally after trimming
                                        // both sides.
                                        if (HostDes.Trim() == item.Attributes.GetNamedItem("Hostname").Value.Trim())
                                        {
                                            if (!String.IsNullOrEmpty(Password))
                                            {
                                                string encPwd = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                                value = HostDes.Trim() + "|" + encPwd;
                                            }
                                            isFound = true;
                                        }
                                        else if (!string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            // Kept entries copy the stored Hostkey as it is, since
                                            // it is already encoded.
                                            value = item.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                                item.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        if (!String.IsNullOrEmpty(value))
                                        {
                                            HDL.Add(value);
                                        }
                                    }
                                }
                            }
                        }
                        if (!isFound && !string.IsNullOrEmpty(Password))
                        {
                            string encPwd = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            HDL.Add(HostDes.Trim() + "|" + encPwd);
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(Password))
                        {
                            string encPwd = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            HDL.Add(HostDes.Trim() + "|" + encPwd);
                        }
                    }
                }
                catch (Exception)
                {
                    // A read or parse failure leaves the file untouched; nothing is written.
                    return;
                }
                try
                {
                    // Write errors are swallowed, so the caller gets no sign of failure.
                    PersonalKey.WriteHostDescriptionsXML(HDL);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rewrites the whole file: a CalvaBex root, the other users' elements copied from the old
        /// file, then one element for the current user. That element holds a HostDesc per list
        /// entry, split on '|' into Hostname and Hostkey, or one empty NoHosts element if the list
        /// is empty.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList)
        {
            string FileName = App.dataPath + "\\HostDescriptions.xml";
            //Delete the existing file.
            IniFile ini = new IniFile("RPCSettings.ini");
            string username = ini.Read("Username", "DesktopIconClick");
            string uname = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
            // below replace added to remove = symbol in base64 string.
            uname = XmlConvert.EncodeName(uname);
            // Keep the other users' nodes; a file that can't be read is left as it is.
            XmlDocument oldDoc = new XmlDocument();
            // With no resolver, loading fetches no external resources the file might refer to.
            oldDoc.XmlResolver = null;
            // The old content has to be read before the delete, because it is the only source for
            // the other users' elements. A load that throws escapes before the delete runs.
            if (File.Exists(FileName))
                oldDoc.Load(FileName);
            try
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);
            }
            catch (Exception)
            {
            }

            try
            {
                XmlTextWriter writer = new XmlTextWriter(FileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("CalvaBex");
                // Only element children of the root are carried over, and the current user's old
                // element is skipped because it is rebuilt below.
                foreach (XmlNode otherUser in oldDoc.SelectNodes("/CalvaBex/*"))
                {
                    if (otherUser.Name != uname)
                        otherUser.WriteTo(writer);
                }
                writer.WriteStartElement(uname);
                foreach (string item in hDList)
                {
                    string[] data = item.Split(new char[] { '|' });
                    writer.WriteStartElement("HostDesc");
                    writer.WriteAttributeString("Hostname", data[0]);
                    writer.WriteAttributeString("Hostkey", data[1]);
                    writer.WriteEndElement();

                }
                if(hDList.Count==0)
                {
                    writer.WriteStartElement("NoHosts");
                    writer.WriteEndElement();
                 }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// To remove the personal key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // While the confirmation is open, the main window's controls and this grid are
            // disabled so that neither takes input. Both are enabled again whatever the answer.
            CalvaBexSuit remote = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
            RPCMessageBox msgbox = new RPCMessageBox();
            remote.DisableEnableControl(false);
            PersonalKeyGrid.IsEnabled = false;
            this.RPCMessageBox.SetParent(this);
            // Returns the user's answer; true means the removal is confirmed.
            bool msgResult = this.RPCMessageBox.ShowHandlerDialog("Are you sure you want to remove Personal Key?", 3, "CalvaBex Confirmation");
            if (msgResult)
            {
                PersonalKeyGrid.IsEnabled = true;
                remote.DisableEnableControl(true);
                // A marker value rather than a key; whoever opened the dialog reads it to tell
                // removal apart from a change.
                NewHostKey = "RMV";
                App._result = true;
                HidePersonalKey();
            }
            PersonalKeyGrid.IsEnabled = true;
            remote.DisableEnableControl(true);
            ErrorChangeKey.Text = string.Empty;
            ChangeButton.Focus();
        }

        /// <summary>
        /// To check all the validations on change personal key before closing the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same validation chain as SetButton_Click, but on the change panel's boxes.
            // Unlike Set, it writes nothing to the ini file and only fills NewHostKey.
            this.ErrorChangeKey.Text = "";            
            if (string.IsNullOrEmpty(NewChangeHKey.Password.Trim()))
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Enter valid Personal Key";
                return;
            }
            if (this.NewChangeHKey.Password.Trim() == "0000")
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "0000 is not a vaild Key. Enter valid Personal Key";
                return;
            }
            if (NewChangeHKey.Password.Trim().Length < 4 ||
                NewChangeHKey.Password.Trim().Length > 15)
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
                return;
            }
            if (NewChangeHKey.Password.StartsWith(" ") || NewChangeHKey.Password.EndsWith(" "))
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Key shouldn't start or end with space";
                return;
            }

            if (!(NewChangeHKey.Password.Equals(ConfirmNewChangeHKey.Password)))
            {
                this.ConfirmNewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Key does not match. Try again.";
                return;
            }

            NewHostKey = NewChangeHKey.Password.Trim();
            App._result = true;
            HidePersonalKey();
        }

        /// <summary>
        /// When Change Personal Key got changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewChangeHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.ErrorChangeKey.Text = "";
            if (this.NewChangeHKey.Password.Trim().Length > 15)
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }

        }

        /// <summary>
        /// To close the screen when click on close button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // The error text is cleared after hiding so that the next display starts clean.
            App._result = false;
            HidePersonalKey();
            Error.Text = string.Empty;
            ErrorChangeKey.Text = string.Empty;
        }

        /// <summary>
        /// To set the light shade on mouse over the close button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover and keyboard focus use the same light image, so tabbing onto the close button
            // looks the same as pointing at it.
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        /// <summary>
        /// To set the strong shade when mouse leave the close button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the normal image.
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// To set the light shade when focus on close button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        /// <summary>
        /// To set the strong shade when focus leaves the close button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }
       
        /// <summary>
        /// Applies the same live 15-character warning to the confirmation box on the change panel.
        /// </summary>
        private void ConfirmNewChangeHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.ErrorChangeKey.Text = "";
            if(this.ConfirmNewChangeHKey.Password.Trim().Length>15)
            {
                this.ConfirmNewChangeHKey.Focus();
                this.ErrorChangeKey.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }
        }

        /// <summary>
        /// Applies the same live 15-character warning to the confirmation box on the set panel.
        /// </summary>
        private void ConfirmNewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {         
            Error.Text = string.Empty;
            if(this.ConfirmNewHKey.Password.Trim().Length>15)
            {
                this.ConfirmNewHKey.Focus();
                this.Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }
        }

        /// <summary>
        /// To close the screen when click on cancel button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Exit_Click, this leaves any error text in place.
            App._result = false;
            HidePersonalKey();
        }

        /// <summary>
        /// To set the color of Remove Personal Key button as original. When mouse moves over the button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // White on hover; the red shade comes back on leave.
            RemoveButton.Foreground = new SolidColorBrush(Colors.White);            
        }

        /// <summary>
        /// To set the Red color as foreground when mouse moves out from button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_MouseLeave(object sender, MouseEventArgs e)
        {
            RemoveButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 100, 94));            
        }

        /// <summary>
        /// Clears all four password boxes on each load so no earlier entry is left behind. It then
        /// focuses the first box of whichever panel is showing, based on whether SetPersonalKey is
        /// visible, and makes that panel's button the default.
        /// </summary>
        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            NewHKey.Clear();
            ConfirmNewHKey.Clear();
            NewChangeHKey.Clear();
            ConfirmNewChangeHKey.Clear();
            if (this.SetPersonalKey.Visibility == Visibility.Visible)
            {
                NewHKey.Focus();
                SetButton.IsDefault = true;
            }
            else
            {
                NewChangeHKey.Focus();
                ChangeButton.IsDefault = true;
            }
        }
    }
}
