using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly object _lockObject = new object();

        public string NewHostKey = string.Empty;

        private DispatcherTimer ApplicationCloseTimer;

        private DispatcherTimer dispatcherTimer;

        private RoutedEventArgs es;

        private const UInt16 EWX_LOGOFF = 0;

        /// <summary>
        /// private variable to store inifile obj
        /// </summary>
        private IniFile ini = new IniFile(RPCConstants.RPC_INI_FILE_NAME);

        private int count = 30;
        private string LogPath = App.dataPath + "RPCPowerOptionLog.txt";

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int ExitWindowsEx(uint uFlags, uint dwReason);
        /// <summary>
        /// Primary constructor in order to get the procees started from mainwindow rather than the app.xaml.cs
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            if (App.IsHostkeyPopup && !File.Exists(LogPath))
            {
                File.Create(LogPath).Dispose();
            }
            if (!App.bLaunchForWeb)
            {
                if (!string.IsNullOrEmpty(App.HostDesc))
                {

                    if (App.HostDesc.Length > 30)
                    {
                        this.HostName.Text = App.HostDesc.Substring(0, 25) + "...";
                    }
                    else
                        this.HostName.Text = App.HostDesc;
                }

                this.Error.Text = "";
                this.KeyTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                if (App.cmdvalue == "1")
                {
                    this.KeyTextBlock.Text = "Enter valid Personal Key";
                    this.KeyTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                }
                else if (App.cmdvalue == "7")
                {
                    ShowPowerOptionPrompt("Sign Out", "The user profile on the remote computer\nwill get logged off.\n\nDo you want to proceed?", "Sign Out(30)");
                }
                else if (App.cmdvalue == "8")
                {
                    ShowPowerOptionPrompt("Restart", "The ongoing session will end and the\nremote computer will restart.\n\nDo you want to proceed?", "Restart(30)");
                }
                else if (App.cmdvalue == "9")
                {
                    ShowPowerOptionPrompt("Safe Mode", "The ongoing session will end and the\nremote computer will restart in safe mode.\n\nDo you want to proceed?", "Safe Mode(30)");
                }

                if (App.cmdvalue == "7" || App.cmdvalue == "8" || App.cmdvalue == "9")
                {
                    HostkeyGrid.Visibility = Visibility.Collapsed;
                    ProgressGrid.Visibility = Visibility.Collapsed;
                    popUpMessageGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    HostkeyGrid.Visibility = Visibility.Visible;
                    ProgressGrid.Visibility = Visibility.Collapsed;
                    popUpMessageGrid.Visibility = Visibility.Collapsed;
                }
                this.Height = 190;
                this.Width = 280;
                this.NewHKey.Focus();
            }
            else
            {
                this.ApplicationCloseTimer = new DispatcherTimer();
                this.ApplicationCloseTimer.Interval = TimeSpan.FromMilliseconds(30000);
                this.ApplicationCloseTimer.Tick += new EventHandler(this.ApplicationCloseTimer_Elapsed);
                this.ApplicationCloseTimer.Start();
                this.HostkeyGrid.Visibility = Visibility.Collapsed;
                this.popUpMessageGrid.Visibility = Visibility.Collapsed;
                this.ProgressGrid.Visibility = Visibility.Visible;
                this.Height = 160;
                this.Width = 420;
                this.WindowHeader.Content = "Connecting to " + App.HostDesc;
            }
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    this.ProductLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Images/Helpdesk-logo.png", UriKind.Relative));
                    this.ProductLogo1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Images/Helpdesk-logo.png", UriKind.Relative));
                    this.ProductLogo2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Images/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception)
                {
                }
            }

        }

        private void ApplicationCloseTimer_Elapsed(object sender, EventArgs args)
        {
            this.ApplicationCloseTimer.Stop();
            this.Close();
        }
        private void ShowPowerOptionPrompt(string MessageName, string DisplayMessage, string Content)
        {
            HostkeyGrid.Visibility = Visibility.Hidden;
            ProgressGrid.Visibility = Visibility.Collapsed;
            popUpMessageGrid.Visibility = Visibility.Visible;
            this.MessageName.Text = MessageName;
            this.DisplayMessage.Text = DisplayMessage;
            m_KeyOk.Content = Content;
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (object senderAr, EventArgs eAr) =>
            {
                dispatcherTimer_Tick(senderAr, eAr, MessageName);
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e, string contentName)
        {
            count--;
            m_KeyOk.Content = contentName + "(" + count + ")";
            if (count == 0)
            {
                m_KeyOk_Click(sender, es);
            }
        }

        /// <summary>
        /// overrided constructor with HostDesc 
        /// </summary>
        /// <param name="HostDesc">hostid to be displayed in the popup window</param>
        public MainWindow(string HostDesc)
        {
            this.InitializeComponent();
            this.HostName.Text = HostDesc;
            if (this.HostName.Text.Length > 20)
            {
                this.HostName.Text = HostDesc.Substring(0, 17) + "...";
            }
            this.Error.Text = "";
            this.NewHKey.Focus();
        }

        /// <summary>
        /// overloaded constructor with host id and error message parameter
        /// </summary>
        /// <param name="HostDesc">host id</param>
        /// <param name="errorMsg">error msg to be displayed</param>
        public MainWindow(string HostDesc, string errorMsg)
        {
            this.InitializeComponent();
            this.HostName.Text = HostDesc;
            if (this.HostName.Text.Length > 20)
            {
                this.HostName.Text = HostDesc.Substring(0, 17) + "...";
            }
            this.Error.Text = errorMsg;
            this.NewHKey.Focus();
        }

        /// <summary>
        /// dragging of the window can be handled from this event function
        /// </summary>
        /// <param name="sender">original source object</param>
        /// <param name="e">mouse down args</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.DragMove();
                }
            }
            catch (Exception)
            {
            }
        }

        int RunCmd(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(
                                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                                            Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ?
                                            @"Sysnative\cmd.exe" :
                                            @"System32\cmd.exe"),
                                            arguments)
            { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            Process process = new Process { StartInfo = startInfo };
            process.Start();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// the private event will be raised when the textbox is changing/ typed
        /// </summary>
        /// <param name="sender">original source object</param>
        /// <param name="e">routed event args</param>
        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.KeyTextBlock.Text = "Enter Personal Key";
            this.KeyTextBlock.Foreground = Brushes.Black;
            this.Error.Text = "";
            if (this.NewHKey.Password.Trim().Length > 15)
            {
                this.NewHKey.Focus();
                this.Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
            }

        }

        private void m_KeyOk_Click(object sender, RoutedEventArgs e)
        {
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            if (App.cmdvalue == "7")
            {
                ExitWindowsEx(EWX_LOGOFF, 0);
            }
            else if (App.cmdvalue == "8")
            {
                int returnVal = RunCmd(@"/c shutdown -r -f -t 0");
                if (returnVal == 1)
                {
                    File.AppendAllText(LogPath, Environment.NewLine + DateTime.Now + ": Restart status : Failed");
                }
                else
                {
                    File.AppendAllText(LogPath, Environment.NewLine + DateTime.Now + ": Restart status : Success");
                }
            }
            else if (App.cmdvalue == "9")
            {
                try
                {
                    string keyPath = @"SYSTEM\CurrentControlSet\Control\SafeBoot\Network\RPCService";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, true))
                    {
                        if (key == null)
                        {
                            Registry.LocalMachine.CreateSubKey(keyPath);
                        }
                    }
                    int returnVal = RunCmd(@"/c bcdedit /set safeboot network & shutdown -r -f -t 0");
                    if (returnVal == 1)
                    {
                        File.AppendAllText(LogPath, Environment.NewLine + DateTime.Now + ": Reboot in safe mode status : Failed");
                    }
                    else
                    {
                        File.AppendAllText(LogPath, Environment.NewLine + DateTime.Now + ": Reboot in safe mode status : Success");
                    }
                }
                catch (Exception ex)
                {
                    File.AppendAllText(LogPath, Environment.NewLine + DateTime.Now + ": Exception at creating RegistryKey : " + ex);
                }
            }
        }

        /// <summary>
        /// the click event of the ok button is handled here and the entered hostkey is validated and saved to the hostdescription xml when Remember Key is enabled
        /// </summary>
        /// <param name="sender">original source object</param>
        /// <param name="e">routed event args</param>
        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            this.Error.Text = "";
            if (string.IsNullOrEmpty(this.NewHKey.Password.Trim()))
            {
                this.KeyTextBlock.Text = "Enter Personal Key";
                this.KeyTextBlock.Foreground = Brushes.Black;
                this.NewHKey.Focus();
                this.Error.Text = "Enter valid Personal Key";
                return;
            }
            if (this.NewHKey.Password.Trim().Length < 4 || this.NewHKey.Password.Trim().Length > 15)
            {
                this.NewHKey.Focus();
                this.Error.Text = "Personal Key should be of minimum 4 and maximum 15 characters";
                return;
            }

            this.NewHostKey = this.NewHKey.Password.Trim();
            ini.Write("ViewerHostKey", this.NewHostKey, "General Settings");
            if (ini.Read(RPCConstants.RPC_INI_SET_RK, RPCConstants.RPC_INI_SEC_ADV) == "1")
            {
                AddToHostDescriptionXML(App.HostDesc, this.NewHostKey);
            }
            this.Close();
        }

        /// <summary>
        /// Base64 encoding of the password
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {

            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(pwdBytes, Base64FormattingOptions.None);
        }

        /// <summary>
        /// the cancel  button click event is handled here and the entered hostkey is nullified
        /// </summary>
        /// <param name="sender">original source object</param>
        /// <param name="e">routed event args</param>
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            this.ini.Write("ViewerHostKey", "4", "General Settings");
            this.Close();
        }


        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            /* Lock for preventing the multiinstance issues*/
            lock (MainWindow._lockObject)
            {
                IniFile ini = new IniFile(RPCConstants.RPC_INI_FILE_NAME);
                List<string> hDList = new List<string>();

                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodes = xmlDoc.SelectNodes("/CalvaBex");
                        XmlNode xmlParent = nodes[0];
                        string sUsrName = ini.Read(RPCConstants.RPC_USERNAME, RPCConstants.RPC_INI_SEC_Desktop_Click);
                        string sBase64UsrName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sUsrName));
                        sBase64UsrName = XmlConvert.EncodeName(sBase64UsrName);
                        XmlNode existingNode = xmlParent.SelectSingleNode(sBase64UsrName);
                        bool isMatch = false;
                        if (existingNode != null)
                        {
                            if (existingNode.HasChildNodes)
                            {
                                foreach (XmlNode xmlN in existingNode.ChildNodes)
                                {
                                    if (xmlN.Attributes.Count == 2)
                                    {
                                        string str = string.Empty;
                                        if (HostDes == xmlN.Attributes.GetNamedItem("Hostname").Value.Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Password))
                                            {
                                                string encPassword = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                                str = HostDes.Trim() + "|" + encPassword;
                                            }
                                            isMatch = true;
                                        }
                                        else if (!string.IsNullOrEmpty(xmlN.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            str = xmlN.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xmlN.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        if (!string.IsNullOrEmpty(str))
                                        {

                                            hDList.Add(str);
                                        }

                                    }

                                }
                            }

                            if (!isMatch && !string.IsNullOrEmpty(Password))
                            {
                                string encPasswrd = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                hDList.Add(HostDes.Trim() + "|" + encPasswrd);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string encPasswrd = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                hDList.Add(HostDes.Trim() + "|" + encPasswrd);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string encPasswrd = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            hDList.Add(HostDes.Trim() + "|" + encPasswrd);
                        }

                    }
                }
                catch (Exception exe)
                {
                    System.Diagnostics.Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + exe.Message + " ]");
                    return;
                }

                try
                {
                    WriteHostDescriptionsXML(hDList);
                }
                catch (Exception exe)
                {
                    System.Diagnostics.Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + exe.Message + " ]");
                }
            }
        }

        public static void WriteHostDescriptionsXML(List<string> hDList)
        {
            string xmlFile = App.dataPath + "\\HostDescriptions.xml";
            IniFile ini = new IniFile(RPCConstants.RPC_INI_FILE_NAME);
            string sUsrName = ini.Read(RPCConstants.RPC_USERNAME, RPCConstants.RPC_INI_SEC_Desktop_Click);
            string sBase64UsrName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sUsrName));
            sBase64UsrName = XmlConvert.EncodeName(sBase64UsrName);
            // Keep the other users' nodes; a file that can't be read is left as it is.
            XmlDocument oldDoc = new XmlDocument();
            oldDoc.XmlResolver = null;
            if (File.Exists(xmlFile))
            {
                oldDoc.Load(xmlFile);
            }
            try
            {
                if (File.Exists(xmlFile))
                {
                    File.Delete(xmlFile);
                }

            }
            catch (Exception)
            {
            }

            try
            {
                XmlTextWriter xmlWrt = new XmlTextWriter(xmlFile, System.Text.Encoding.UTF8);

                xmlWrt.Formatting = Formatting.Indented;
                xmlWrt.WriteStartDocument();
                xmlWrt.WriteStartElement("CalvaBex");
                foreach (XmlNode otherUser in oldDoc.SelectNodes("/CalvaBex/*"))
                {
                    if (otherUser.Name != sBase64UsrName)
                    {
                        otherUser.WriteTo(xmlWrt);
                    }
                }
                xmlWrt.WriteStartElement(sBase64UsrName);
                foreach (string str in hDList)
                {
                    string[] arrStr = str.Split(new char[] { '|' });
                    xmlWrt.WriteStartElement("HostDesc");
                    xmlWrt.WriteAttributeString("Hostname", arrStr[0]);
                    xmlWrt.WriteAttributeString("Hostkey", arrStr[1]);
                    xmlWrt.WriteEndElement();
                }
                if (hDList.Count == 0)
                {
                    xmlWrt.WriteStartElement("NoHosts");
                    xmlWrt.WriteEndElement();
                }
                xmlWrt.WriteEndElement();
                xmlWrt.WriteEndElement();
                xmlWrt.WriteEndDocument();
                xmlWrt.Flush();
                xmlWrt.Close();
            }
            catch (Exception exe)
            {
                System.Diagnostics.Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at WriteHostDescriptionsXML:  " + exe.Message + " ]");
            }
        }

        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            /* Lock for preventing the multiinstance issues*/
            lock (MainWindow._lockObject)
            {
                HostDic = new Dictionary<string, string>();

                IniFile ini = new IniFile(RPCConstants.RPC_INI_FILE_NAME);
                string sUsrName = ini.Read(RPCConstants.RPC_USERNAME, RPCConstants.RPC_INI_SEC_Desktop_Click);
                string sBase64UsrName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sUsrName));
                sBase64UsrName = XmlConvert.EncodeName(sBase64UsrName);

                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodes = xmlDoc.SelectNodes("/CalvaBex");
                        string nodeHD = string.Empty;
                        string nodeHK = string.Empty;
                        XmlNode xmlParent = nodes[0];

                        XmlNode existingNode = xmlParent.SelectSingleNode(sBase64UsrName);
                        if (existingNode != null)
                        {
                            if (existingNode.HasChildNodes)
                            {
                                foreach (XmlNode xmlN in existingNode.ChildNodes)
                                {
                                    if (xmlN.Attributes.Count == 2)
                                    {
                                        nodeHD = xmlN.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        nodeHK = xmlN.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        if (!string.IsNullOrEmpty(nodeHK))
                                        {
                                            byte[] decBytes = System.Convert.FromBase64String(nodeHK);
                                            HostDic.Add(nodeHD, System.Text.Encoding.UTF8.GetString(decBytes));
                                        }

                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception exe)
                {
                    System.Diagnostics.Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + exe.Message + " ]");
                }
            }
        }

        private void KeyOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void KeyOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ProgressClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ProgressClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void ProgressClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
