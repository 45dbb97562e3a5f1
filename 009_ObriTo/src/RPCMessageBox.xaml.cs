/*
 * Class RPCMessageBox : To display dialog in UI Thread
 */

using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : UserControl
    {
       
        /// <summary>
        /// Cleared before each show method's wait loop and set by HideHandlerDialog; the loop polls
        /// it to know when the user has dismissed the dialog.
        /// </summary>
        private bool _hideRequest = false;
        private UIElement _parent;
        /// <summary>
        /// Backs the Message property with an empty-string default; the show methods write
        /// rpcLabel.Text directly and do not read this property.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(RPCMessageBox), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Display type chosen by the caller: 1 shows a single OK button, 3 shows Yes and No, and 2
        /// only adjusts text alignment. Button_Click_1 reads it to decide the result.
        /// </summary>
        private int m_nDisplayType;
        /// <summary>
        /// Settings file read for the product version, the release date and the stored user name.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Initializes the control in collapsed state
        /// </summary>
	    public RPCMessageBox()
	    {
            InitializeComponent();
            // The control stays collapsed until a show method makes it visible, so it can sit in a
            // parent layout without appearing.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only stores the element; nothing else in this class reads it.
        /// </summary>
        public void SetParent(UIElement parent)
        {
            _parent = parent; 
        }

        /// <summary>
        /// Gets or sets value of the Message dependency property. 
        /// </summary>
        public string Message
        {
            // Message is stored through the dependency property system, so it can take part in
            // XAML bindings.
            get{ return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Displays Confirmation dialog for user action.
        /// Parameters: custom message and message box type
        /// Displays Confirmation dialog for user action.
        /// Displays message box with messages.
        /// Displays Yes or no dialog to confirm user action.
        /// </summary>
        public bool ShowHandlerDialog(string displayString,int displayType=1,string header="")
        {
            // Reuses this instance as a modal prompt: it sets up the message panel, then blocks in
            // a polling loop until a button handler hides the control, and returns the shared
            // App._result that the handler set.
            RPCMessageBox rpcMsgBox = new RPCMessageBox(displayString, displayType, header);
            m_nDisplayType = displayType;

            // Messages of 70 characters or fewer are centred. For example, a 45-character message
            // is centred, while a 120-character one keeps the label's current alignment.
            bool centerText = false;
            if (displayString.Length <= 70)
            {
                centerText = true;
            }

            rpcLabel.Text = displayString;
            this.Visibility = System.Windows.Visibility.Visible;
            // Only one content panel is visible at a time, so the upgrade and About panels are
            // collapsed before the message panel is shown.
            UpgradeGrid.Visibility = System.Windows.Visibility.Collapsed;
            About.Visibility = System.Windows.Visibility.Collapsed;
            MessageGrid.Visibility = System.Windows.Visibility.Visible;
            // This variant has no note, so a note left visible by an earlier
            // ShowHandlerDialogWithNote call is hidden.
            NoteForLabel.Visibility = System.Windows.Visibility.Collapsed;

            rpcLabel.Text = displayString;
            // A null or empty header falls back to a fixed default heading.
            if (String.IsNullOrEmpty(header))
            {
                this.headingLabel.Content = "CalvaBex Confirmation";
            }
            else
            {
                this.headingLabel.Content = header;
            }


            // With type 1, only the Cancel button is shown, relabelled OK and made the default so
            // Enter presses it. Because m_nDisplayType is 1, either click handler returns true.
            if ( displayType == 1)
            {
                rpcMsgCancel.Content = "OK";
                rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
                if(centerText)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
                rpcMsgCancel.IsDefault = true;
            }
            // Type 3 shows both buttons as Yes and No. Button_Click returns true and
            // Button_Click_1 returns false for this type.
            if ( displayType == 3)
            {
                rpcMsgOk.Visibility  = System.Windows.Visibility.Visible;
                rpcMsgOk.Content = "Yes";
                rpcMsgCancel.Visibility  = System.Windows.Visibility.Visible;
                rpcMsgCancel.Content = "No";
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            // Type 2 sets no button labels or visibility, so whatever an earlier call on this same
            // instance set for the buttons carries over.
            if (displayType == 2)
            {
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }


            // The flag must be reset before the loop starts; otherwise a true value left over from
            // the previous dismissal would end the wait at once.
            this._hideRequest = false;
            while (!this._hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted ||
                    this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
 
                // Invoking an empty delegate at Background priority lets higher-priority queued
                // work, such as input and rendering, run first. This keeps the UI responsive and
                // lets the button clicks reach their handlers while this method is still on the
                // call stack.
                this.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new ThreadStart(delegate { }));

                // The 20 ms sleep limits the polling rate, so a dismissal is noticed within about
                // one sleep period.
                Thread.Sleep(20);
            }
            // App._result is static and shared. If the loop ends because the dispatcher is
            // shutting down, the value returned is whatever the last handler stored.
            return App._result;
        }

        /// <summary>
        /// Works like ShowHandlerDialog but also shows a note line. The header is used exactly as
        /// given, with no default, so an empty header leaves an empty heading.
        /// </summary>
        public bool ShowHandlerDialogWithNote(Window parent, string displayString, string note,  int displayType = 1, string header = "")
        {
            RPCMessageBox rpcMsgBox = new RPCMessageBox(displayString, note, displayType, header);
            m_nDisplayType = displayType;
            bool centerText = false;
            if (displayString.Length <= 70)
            {
                centerText = true;
            }

            
            rpcLabel.Text = displayString;
            if (note == "1")
            {
                //To fix height issue when note needs to be shown in upgrade dialog
                this.Height = 235;
            }
            else
            {
                this.Height = 215;
            }
            this.Visibility = System.Windows.Visibility.Visible;
            UpgradeGrid.Visibility = System.Windows.Visibility.Collapsed;
            About.Visibility = System.Windows.Visibility.Collapsed;
            MessageGrid.Visibility = System.Windows.Visibility.Visible;

            // The note label is made visible here whatever the note text is.
            NoteForLabel.Visibility = System.Windows.Visibility.Visible;


            rpcLabel.Text = displayString;
           
            this.headingLabel.Content = header;
          
            NoteForLabel.Text = note;
            
            if (displayType == 1)
            {
                rpcMsgCancel.Content = "OK";
                rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
                rpcMsgCancel.IsDefault = true;
            }
            if (displayType == 3)
            {
                rpcMsgOk.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Content = "Yes";
                rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
                rpcMsgCancel.Content = "No";

                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            if (displayType == 2)
            {
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
               
            }




            this._hideRequest = false;
            while (!this._hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted ||
                    this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }

                this.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new ThreadStart(delegate { }));

                Thread.Sleep(20);
            }
            return App._result;
        }

        /// <summary>
        /// Switches this instance to the upgrade panel with a single OK button, then waits in the
        /// same polling loop. Since m_nDisplayType is 1, dismissal through either handler returns
        /// true.
        /// </summary>
        public bool UpgradeForMaxHostReached(Window parent)
        {
            RPCMessageBox rpcMsgBox = new RPCMessageBox(1);
            m_nDisplayType = 1;
            this.Visibility = System.Windows.Visibility.Visible;
            MessageGrid.Visibility = System.Windows.Visibility.Collapsed;
            About.Visibility = System.Windows.Visibility.Collapsed;
            UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
            headingLabel.Content = "Upgrade Account";
            rpcMsgCancel.Content = "OK";
            rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
            rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
            this._hideRequest = false;
            while (!this._hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted ||
                    this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }

                this.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new ThreadStart(delegate { }));

                Thread.Sleep(20);
            }
            return App._result;
        }

        /// <summary>
        /// Switches to the About panel and waits for dismissal like the other show methods.
        /// m_nDisplayType is set to 1, so the OK click returns true.
        /// </summary>
        public bool AboutCalvaBex()
        {
            RPCMessageBox rpcMsgBox = new RPCMessageBox(2);
            m_nDisplayType = 1;
            this.Visibility = System.Windows.Visibility.Visible;
            MessageGrid.Visibility = System.Windows.Visibility.Collapsed;
            UpgradeGrid.Visibility = System.Windows.Visibility.Collapsed;
            About.Visibility = System.Windows.Visibility.Visible;
           
            headingLabel.Content = "About CalvaBex";
            // The version text is built from two keys in the General Settings section as "version
            // ( date )". For example, values X and Y give "X ( Y )".
            version.Text=ini.Read("ProductVersion", "General Settings") + " ( "+ini.Read("ReleaseDate", "General Settings")+" )";
            rpcMsgCancel.Content = "OK";
            rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
            rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
            this._hideRequest = false;
            while (!this._hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }

                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                Thread.Sleep(20);
            }
            return App._result;
        }

        /// <summary>
        /// Hides dialog
        /// </summary>
        private void HideHandlerDialog()
        {
            // Setting the flag ends the show method's wait loop on its next check. Collapsing the
            // control removes it from layout, so it takes no space until the next show call.
            this._hideRequest = true;
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Displays different message boxes with confirmation dialog for user action.
        /// Displays message box with messages.
        /// Displays Yes or no dialog to confirm user action.
        /// </summary>
        public RPCMessageBox(string displayString,int displayType=1, string header = "")
        {
            // Configures a new instance for a message without showing it and without waiting.
            // Unlike the parameterless constructor, it does not collapse the control.
            InitializeComponent();
            m_nDisplayType = displayType;

            bool centerText = false;
            if (displayString.Length <= 70)
            {
                centerText = true;
            }

            rpcLabel.Text = displayString;
            // Only an exactly empty header gets the default heading. A null header is passed to
            // the label as it is.
            if (header == "")
            {
                this.headingLabel.Content = "CalvaBex Confirmation";
            }
            else
            {
                this.headingLabel.Content = header;
            }

            if (displayType == 1)
            {
                rpcMsgCancel.Content = "OK";
                rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
                rpcMsgCancel.IsDefault = true;
            }
            // Type 3 relabels the buttons here but leaves their visibility as declared in the
            // XAML.
            if (displayType == 3)
            {
                rpcMsgOk.Content = "Yes";
                rpcMsgCancel.Content = "No";

                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            if (displayType == 2)
            {
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }

            }


        }

        /// <summary>
        /// Same setup as the message constructor, plus the note-dependent height. The note label is
        /// made visible here, but its text is not assigned in this constructor.
        /// </summary>
        public RPCMessageBox(string displayString, string note, int displayType = 1, string header = "")
        {
            InitializeComponent();
            m_nDisplayType = displayType;

            bool centerText = false;
            if (displayString.Length <= 70)
            {
                centerText = true;
            }

            rpcLabel.Text = displayString;
            if (note == "1")
            {
                //To fix height issue when note needs to be shown in upgrade dialog
                this.Height = 235;
            }
            else
            {
                this.Height = 215;
            }
            NoteForLabel.Visibility = System.Windows.Visibility.Visible;
            if (header == "")
            {
                this.headingLabel.Content = "CalvaBex Confirmation";
            }
            else
            {
                this.headingLabel.Content = header;
            }

            if (displayType == 1)
            {
                rpcMsgCancel.Content = "OK";
                rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
                rpcMsgCancel.IsDefault = true;
            }
            if (displayType == 3)
            {
                rpcMsgOk.Content = "Yes";
                rpcMsgCancel.Content = "No";

                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            if (displayType == 2)
            {
                if (centerText == true)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }

            }


        }
        /// <summary>
        /// Type 2 prepares the About panel and any other value prepares the upgrade panel. The
        /// display type is fixed at 1 so that the single OK button returns true.
        /// </summary>
        public RPCMessageBox(int type)
        {
            InitializeComponent();
            m_nDisplayType = 1;

            MessageGrid.Visibility = System.Windows.Visibility.Collapsed;
            if (type == 2)
            {
                headingLabel.Content = "About CalvaBex";
                // Reads the same two settings keys as AboutCalvaBex, in the same "version ( date
                // )" format.
                version.Text= ini.Read("ProductVersion", "General Settings") + " ( " + ini.Read("ReleaseDate", "General Settings") + " )";
                About.Visibility = System.Windows.Visibility.Visible;
                UpgradeGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                headingLabel.Content = "Upgrade Account";
                UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
                About.Visibility = System.Windows.Visibility.Collapsed;
            }
              
            rpcMsgCancel.Content = "OK";
            rpcMsgCancel.Visibility = System.Windows.Visibility.Visible;
            rpcMsgOk.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Always reports true, whatever the display type, and then ends the wait loop through
        /// HideHandlerDialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App._result = true;
            this.HideHandlerDialog();
        }

        /// <summary>
        /// Reports true only for type 1, where this handler acts as OK. For types 2 and 3 it
        /// reports false, which for type 3 means No.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // m_nDisplayType is set by the constructors and by each show method.
            if (m_nDisplayType == 1)
            {
                App._result = true;
            }
            else
            {
                App._result = false;
            }
            this.HideHandlerDialog();
        }

        /// <summary>
        /// To decode Base64 encoded password
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            // Converts Base64 text back into a UTF-8 string; for example, "aGk=" becomes "hi".
            // Text that is not valid Base64 makes Convert.FromBase64String throw FormatException,
            // which this method does not catch.
            System.Byte[] password       = System.Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(password);
        }

        /// <summary>
        /// Reads the viewer token from the AT section, then looks up the topic in that section
        /// under the trimmed user name from DesktopIconClick. It then opens the portal's upgrade
        /// address through the shell. If any of these steps throws, the catch opens the plain login
        /// page instead.
        /// </summary>
        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile ini1 = new IniFile("RPCSettings.ini");
                string sAccessToken = ini1.Read("ViewerAT", "AT");
                string sName = ini.Read("Username", "DesktopIconClick");
                string sTopic = ini1.Read(sName.Trim(), "AT");
                //Login by Automatic method and call from Upgrade dialog box

                string data = "";
                // Each name and value is form-encoded, so a token such as "a b" is sent as "a+b".
                // The result has the shape token=T&topic=S&op=upgrade.
                data += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(sAccessToken) + "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(sTopic) + "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade");
                //Call Automatic Login portal
                System.Diagnostics.Process.Start("https://www.desk-portal.example/portal/auto?" + data);
            }
            catch (Exception except)
            {
                //Call Normal Login portal - as Upgrade button clicked
                System.Diagnostics.Process.Start("https://www.desk-portal.example/portal/login");
            }
        }


        #region for style
        /// <summary>
        /// These hover handlers for the labels and buttons all have empty bodies, so hovering has
        /// no effect from code-behind.
        /// </summary>
        private void Label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
           
        }
        private void Label_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        
        }
        private void rpcMsgOk_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }
        private void rpcMsgOk_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            
        }
        private void rpcMsgCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
     
        }
        private void rpcMsgCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
         
        }
        #endregion
                                                                                                                
    }

    
}
