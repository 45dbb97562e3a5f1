/*
 * Shows a panel that asks the user for a personal key for one host, blocks the caller while the
 * panel is open, and can save the key to a per-user XML store. ShowPromptForHostKey makes the
 * panel visible and pumps the dispatcher until the OK or Cancel handler sets App._result and calls
 * HidePromptForHostKey; it then returns that result. On OK, a trimmed key of 4 to 15 characters
 * goes into NewHostKey. When the RememberKey setting is "1", the key is also passed to
 * AddToHostDescriptionXML. That method rebuilds the current user's host list from
 * HostDescriptions.xml and hands it to WriteHostDescriptionsXML, which rewrites the file and keeps
 * the other users' nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Management;
using System.Windows.Media.Effects;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for PromptForHostKey.xaml
    /// </summary>
    public partial class PromptForHostKey : UserControl
    {
        /// <summary>
        /// Holds the trimmed key after a successful OK; it stays empty if the user cancels.
        /// </summary>
        public string NewHostKey = string.Empty;
        /// <summary>
        /// Static, so calls to AddToHostDescriptionXML from any instance or thread run one at a
        /// time while they read and rewrite the shared XML file; WriteHostDescriptionsXML takes no
        /// lock of its own.
        /// </summary>
        public static readonly object _lockObject = new object();
        /// <summary>
        /// Set by HidePromptForHostKey; ShowPromptForHostKey polls it to end its wait loop.
        /// </summary>
        bool _hideRequest = false;
        private UIElement _parent;

        public PromptForHostKey()
        {
            InitializeComponent();
            // Only this constructor starts the control collapsed, so ShowPromptForHostKey is what
            // reveals it.
            this.Visibility = Visibility.Collapsed;
            Error.Text = "";
            NewHKey.Focus();
        }

        public void SetParent(UIElement parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// Full, untruncated host description; it is the key matched against the Hostname attribute
        /// when the key is saved.
        /// </summary>
        string HD = string.Empty;
        IniFile ini = new IniFile("RPCSettings.ini");        

        public PromptForHostKey(string HostDesc)
        {
            InitializeComponent();
            
            HD = HostName.Text = HostDesc;
            // Names longer than 20 characters are cut to 17 plus "...", so the shown text is at
            // most 20 characters; a 25-character name shows its first 17 characters.
            if (HostName.Text.Length > 20)
            {                                
                 HostName.Text = HostDesc.Substring(0, 17) + "...";
            }
            Error.Text = "";
            NewHKey.Focus();
        }

        /// <summary>
        /// Returns only after OK or Cancel hides the panel, or after the dispatcher starts shutting
        /// down; in that case it returns whatever App._result already holds.
        /// </summary>
        public bool ShowPromptForHostKey(string HostDesc,string errorMsg)
        {
            HD = HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17) + "...";
                HostName.ToolTip = HD;
            }

            Error.Text = errorMsg;

            this.Visibility = Visibility.Visible;
            NewHKey.Focus();

            // Reset before the loop so that a hide request from an earlier showing cannot end this
            // wait at once.
            _hideRequest = false;
            while (!_hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }

                // An empty delegate invoked at Background priority lets input, layout and render
                // work queued ahead of it run, so the buttons stay usable while this method
                // blocks; the 20 ms sleep keeps the loop from spinning the CPU.
                this.Dispatcher.Invoke(DispatcherPriority.Background,new System.Threading.ThreadStart(delegate { }));
                Thread.Sleep(20);
            }

            return App._result;
        }

        void HidePromptForHostKey()
        {
            // Setting the flag ends the wait loop in ShowPromptForHostKey on its next pass.
            _hideRequest = true;
            this.Visibility = Visibility.Collapsed;
        }

        public PromptForHostKey(string HostDesc, string errorMsg)
        {
            InitializeComponent();

            HD = HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17) + "...";
                HostName.ToolTip = HD;
            }

            Error.Text = errorMsg;
            NewHKey.Focus();
        }

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            NewHKey.Clear();
            NewHKey.Focus();
        }

        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            Error.Text = "";
            // Checks are made on the trimmed password, so "  ab  " counts as 2 characters and is
            // rejected by the length rule below.
            if (string.IsNullOrEmpty(NewHKey.Password.Trim()))
            {
                NewHKey.Focus();
                Error.Text = "Enter valid Personal Key";
                return;
            }

            if (NewHKey.Password.Trim().Length<4 || NewHKey.Password.Trim().Length > 15)
            {
                NewHKey.Focus();
                Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
                return;
            }
            // The stored key is the trimmed text, not the raw password box content.
            NewHostKey = NewHKey.Password.Trim();

            if (ini.Read("RememberKey", "Advanced Settings") == "1")
            {
                AddToHostDescriptionXML(HD, NewHostKey);
            }
            // App._result must be set before hiding, because the waiting ShowPromptForHostKey
            // returns that value as soon as the flag changes.
            App._result=true;
            HidePromptForHostKey();
        }

        /// <summary>
        /// Builds "hostname|key" entries for the current user and writes them out. A matching host
        /// gets the new key, Base64-encoded. With an empty Password, the matching host is dropped.
        /// Other hosts keep their stored key. Any exception while reading ends the method without
        /// writing.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            lock (_lockObject)
            {
                IniFile ini1 = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;

                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        {
                            doc.Load((App.dataPath + "HostDescriptions.xml"));
                            XmlNodeList xnList = doc.SelectNodes("/CalvaBex");

                            XmlNode xNode = xnList[0];

                            string username = ini1.Read("Username", "DesktopIconClick");
                            // The user node name is the Base64 of the Username setting, passed
                            // through XmlConvert.EncodeName so that characters such as '+', '/'
                            // and '=' form a valid element name; "bob" gives "Ym9i".
                            string encodeWindowsusername = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                            encodeWindowsusername = System.Xml.XmlConvert.EncodeName(encodeWindowsusername);

                            XmlNode nodeWithUsername = xNode.SelectSingleNode(encodeWindowsusername);

                            bool Found = false;
                            if (nodeWithUsername != null)
                            {
                                if (nodeWithUsername.HasChildNodes)
                                {
                                    foreach (XmlNode childNode in nodeWithUsername.ChildNodes)
                                    {
                                        //For current host update host key
                                        if (childNode.Attributes.Count == 2)
                                        {
                                            string newEntry = string.Empty;
                                            if (HostDes.Trim() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                            {
                                                if (!string.IsNullOrEmpty(Password))
                                                {
                                                    // For the key "abcd" this stores "YWJjZA==".
                                                    string p1enc = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                                    newEntry = HostDes.Trim() + "|" + p1enc;
                                                }
                                                Found = true;
                                            }
                                            else if (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                newEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            if (!string.IsNullOrEmpty(newEntry))
                                                hDList.Add(newEntry);
                                        }
                                    }
                                }
                            }

                            // Adds a new host that was not in the list; an empty Password adds
                            // nothing.
                            if (!Found && !string.IsNullOrEmpty(Password))
                            {
                                string p1enc = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                hDList.Add(HostDes.Trim() + "|" + p1enc);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Password))
                        {
                            // With no file yet, the list holds at most this one entry.
                            string p1enc = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            hDList.Add(HostDes.Trim() + "|" + p1enc);
                        }
                    }
                }
                catch (System.Exception)
                {
                    return;
                }

                try
                {
                    WriteHostDescriptionsXML(hDList);

                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Each string must contain a '|' separating the hostname from the encoded key, since the
        /// parts are read as s2[0] and s2[1].
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList)
        {

            string fileName = App.dataPath + "\\HostDescriptions.xml";

            IniFile ini2 = new IniFile("RPCSettings.ini");
            string username = ini2.Read("Username", "DesktopIconClick");
            string encodeWindowsusername = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            encodeWindowsusername = System.Xml.XmlConvert.EncodeName(encodeWindowsusername);

            // Keep the other users' nodes; a file that can't be read is left as it is.
            XmlDocument oldDoc = new XmlDocument();
            oldDoc.XmlResolver = null;
            if (File.Exists(fileName))
            {
                // The old document is loaded before the file is deleted so that other users' nodes
                // can be copied back. A load failure propagates to the caller before anything is
                // deleted.
                oldDoc.Load(fileName);
            }

            try
            {
                if (File.Exists(fileName))
                {
                    // A failed delete is ignored; the writer below then tries to overwrite the
                    // file.
                    File.Delete(fileName);
                }
            }
            catch (System.Exception)
            {
            }
            try
            {
                XmlTextWriter xtw = new XmlTextWriter(fileName, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;

                // write document XML declaration
                xtw.WriteStartDocument();

                // write root grouping element
                xtw.WriteStartElement("CalvaBex");

                // Copies every root child except the current user's, which is rebuilt from hDList
                // below.
                foreach (XmlNode otherUser in oldDoc.SelectNodes("/CalvaBex/*"))
                {
                    if (otherUser.Name != encodeWindowsusername)
                    {
                        otherUser.WriteTo(xtw);
                    }
                }

                xtw.WriteStartElement(encodeWindowsusername);

                foreach (string hd in hDList)
                {
                    string[] s2 = hd.Split('|');
                    xtw.WriteStartElement("HostDesc");

                    xtw.WriteAttributeString("Hostname", s2[0]);
                    xtw.WriteAttributeString("Hostkey", s2[1]);

                    xtw.WriteEndElement();
                }
                // An empty list still writes a NoHosts child, so the user's element is not left
                // empty.
                if (hDList.Count == 0)
                {
                    xtw.WriteStartElement("NoHosts");                    
                    xtw.WriteEndElement();
                }
                // The two end calls close the user element and then the CalvaBex root.
                xtw.WriteEndElement();
                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();
            }
            catch (System.Exception)
            {
            }

        }

        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel reports false to the waiting ShowPromptForHostKey and leaves NewHostKey
            // unchanged.
            App._result = false;
            HidePromptForHostKey();
        }

        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each edit resets the label and clears any earlier error.
            KeyTextBlock.Text = "Enter Personal Key";
            KeyTextBlock.Foreground = System.Windows.Media.Brushes.Black;
            Error.Text = "";
            // Over-length input is flagged while typing, but only KeyOk_Click rejects it.
            if (NewHKey.Password.Trim().Length > 15)
            {
                NewHKey.Focus();
                Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }
        }

        private void KeyOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand and arrow cursors are not applied while the control shows the wait cursor.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void KeyOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void Help_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // The tooltip is assigned on hover rather than in markup.
            PersonalKeyHelp.ToolTip = "Forgot your Personal Key? \nLearn more on how to reset it.";
        }

        private void Help_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }            
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.keyhelp-portal.example/faq.htm#34");
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

    }
}
