/*
 * Collects a one-time verification code after login and posts it, or a request to resend it, to a
 * validation endpoint. The result goes back to the caller through App.sRetun2FA and
 * App.oReturn2FA. The constructor stores the machine id, login and proxy credentials, and both
 * Verify_Click and Resend_Code pass them to HttpWebResponseHandler. That method builds an
 * encrypted body with ServerCommunicator, sends a synchronous POST and acts on the JSON "status"
 * field. Messages appear through DisplayUItext, which starts a shared 10-second DispatcherTimer;
 * its tick hides the message and shows ForgotPasswordButton again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ObriTo;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

using TalnoVikLog = ObriTo.RPCSuiteLog;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for Login2FAuthentication.xaml
    /// </summary>
    public partial class Login2FAuthentication : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region Variables
        /// <summary>
        /// Set once in the constructor and sent with every request through GetAESGCMEncryption; the
        /// proxy pair becomes the proxy's NetworkCredential.
        /// </summary>
        private string sMacID = string.Empty;
        private string sUserName = string.Empty;
        private string sPassword = string.Empty;
        private string sProxyName = string.Empty;
        private string sProxyPassword = string.Empty;
        /// <summary>
        /// Request timeout in milliseconds, so 12000 allows 12 seconds; it is public, so a caller
        /// must change it before a request is sent.
        /// </summary>
        public int HTTPTIMEOUT = 12000;
        /// <summary>
        /// Position that MainScreen_StateChanged puts back when the window returns to Normal state.
        /// </summary>
        double leftprev;
        double topprev;


        private const string Authentication2FA_Post = "https://web1.service.example/rpcnew/api/login/v2/validateLogin";

        private const string HelpTool_Link = @"https://www.service.example/faq_security.htm#2fa1";

        /// <summary>
        /// Operation codes passed to GetAESGCMEncryption; the same value picks the branch taken in
        /// the "OK" case of HttpWebResponseHandler.
        /// </summary>
        private const int VERIFY = 1;
        private const int RESEND = 2;

        private ServerCommunicator CommunicatorObj;

        /// <summary>
        /// Request type passed to GetAESGCMEncryption for every verify or resend call.
        /// </summary>
        private const string AUTHENTICATION = "TRUSTED_2FA";
        private const string REGISTER = "REGISTER";

        /// <summary>
        /// Created lazily by DisplayUItext and reused, so all messages share one countdown.
        /// </summary>
        private DispatcherTimer timer2FA;
        #endregion

        #region Constructor
        public Login2FAuthentication(string MacID, string UserName, string Password, string ProxyName, string ProxyPassword)
        {
            // Runs first so the named controls exist before any handler touches them.
            InitializeComponent();
            sMacID = MacID;
            sUserName = UserName;
            sPassword = Password;
            sProxyName = ProxyName;
            sProxyPassword = ProxyPassword;
            CommunicatorObj = new ServerCommunicator();
        }

        #endregion


        #region Window Implementations

        /// <summary>
        /// Restores the saved Left/Top whenever the window goes back to Normal, for example after
        /// being minimized.
        /// </summary>
        private void MainScreen_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                Left = leftprev;
                Top = topprev;
            }
        }

        private void MainScreen_Closed(object sender, EventArgs e)
        {
        }

        private void MainScreen_Activated(object sender, EventArgs e)
        {
            // Puts the caret in the code box each time the window is activated, so the user can
            // type at once.
            otp2fav.Focus();
        }

        private void MainScreen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The sentinel is set before Close so the owner, reading App.sRetun2FA after the
            // window closes, can tell a cancel from a server result.
            App.sRetun2FA = "CLOSE_2FA_WIN";
            this.Close();
        }
        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            App.sRetun2FA = "CLOSE_2FA_WIN";
            Close();
        }

        #region Input Validation Helping Functions

        /// <summary>
        /// Accepts only a non-null code of at least two characters that are all digits. "123456"
        /// passes, "7" fails the length test, and "12a4" fails because the pattern finds "a". A
        /// null password returns false without showing a message.
        /// </summary>
        bool InputValidationOTPText()
        {
            if (otp2fav.Password != null)
            {
                Regex r = new Regex("[^0-9]+");
                Match m = r.Match(otp2fav.Password);
                if ((otp2fav.Password.Length < 2) || m.Success)
                {
                    DisplayUItext("      Enter a valid verification code", 1);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Colorcode 1 shows red text; 2 shows green text and also resizes and moves the text
        /// block; any other value keeps the current color. Every call hides ForgotPasswordButton,
        /// and the timer later shows it again.
        /// </summary>
        void DisplayUItext(string strDisplaytext, int colorcode)
        {
            ForgotPasswordButton.Visibility = Visibility.Hidden;
            if (colorcode == 1)
            {
                errorText.Foreground = Brushes.Red;
            }
            else if (colorcode == 2)
            {
                errorText.Foreground = Brushes.Green;
                errorText.Margin = new Thickness(110, 140, 110, 80);
                errorText.Width = 250;
            }
            errorText.Visibility = Visibility.Visible;
            errorText.Text = strDisplaytext;
            if (timer2FA == null)
            {
                timer2FA = new DispatcherTimer();
            }
            // Setting Interval and IsEnabled restarts the countdown, so the latest message stays a
            // full 10 seconds. Each call also adds ResetTextInUI to Tick once more.
            timer2FA.Interval = TimeSpan.FromMilliseconds(10000); //10 Sec 
            timer2FA.IsEnabled = true;
            timer2FA.Tick += ResetTextInUI;
        }

        #endregion

        #region Button Click Event
        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            // A failed check has already shown its message, so nothing is sent.
            if (InputValidationOTPText())
            {
                // The request runs synchronously on the UI thread, under the wait cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                HttpWebResponseHandler(VERIFY, Convert.ToString(otp2fav.Password));
                // Exceptions after the body is built are caught inside the handler, so the wait
                // cursor is normally cleared here.
                Mouse.OverrideCursor = null;
            }
        }

        private void Resend_Code(object sender, RoutedEventArgs e)
        {
            // Clears the box so a stale code is not resubmitted; the resend carries an empty
            // passcode and skips validation.
            otp2fav.Password = "";
            HttpWebResponseHandler(RESEND, string.Empty);
        }
        #endregion

        #region Event Handler Functions
        private void ResetTextInUI(object sender, EventArgs e)
        {
            // Reverses DisplayUItext: hides the message and brings back the button it hid.
            errorText.Visibility = Visibility.Hidden;
            ForgotPasswordButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles both verify and resend. Any HTTP status code that HttpWebRequest reports as an
        /// error arrives in the WebException catch, where the error body is read. Verify closes the
        /// window only when the OK reply carries an "error" entry; other outcomes show a message,
        /// log, or close the window.
        /// </summary>
        private void HttpWebResponseHandler(int iVerfy, string sPasscode)
        {
            // Always empty here; it is passed as a separate argument to GetAESGCMEncryption.
            string ModifyMacID = string.Empty;
            // Built outside the try, so an exception from the encryption step goes up to the click
            // handler.
            string PostData = CommunicatorObj.GetAESGCMEncryption(sMacID, sUserName, sPassword, ModifyMacID, AUTHENTICATION, iVerfy, sPasscode);
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Authentication2FA_Post);
                request.Timeout = HTTPTIMEOUT;
                request.Method = "POST";
                // Takes the request's default proxy and attaches the stored proxy credentials to
                // it.
                IWebProxy proxy = request.Proxy;
                proxy.Credentials = new NetworkCredential(sProxyName, sProxyPassword);
                request.Proxy = proxy;
                // The body is sent as ASCII bytes. ContentLength must be set from their count
                // before GetRequestStream is called.
                byte[] bytes = Encoding.ASCII.GetBytes(PostData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = bytes.Length;
                request.UserAgent = CommunicatorObj.AGENT + App.Version;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                // For an error status HttpWebRequest throws WebException here, so the check below
                // sees only responses it returned.
                HttpWebResponse respMessage = (HttpWebResponse)request.GetResponse();

                if (respMessage == null || respMessage.StatusCode != HttpStatusCode.OK)
                {
                    if (respMessage != null)
                        TalnoVikLog.WriteLogFile("NO INTERNET: URL status code - " + respMessage.StatusCode.ToString());
                    else
                        TalnoVikLog.WriteLogFile("NO INTERNET: response null");
                    // Flags the outcome for the caller; reading continues below.
                    App.sRetun2FA = "NO INTERNET";
                }
                StreamReader readerMessage = new StreamReader(respMessage.GetResponseStream());

                string finalMessage = readerMessage.ReadToEnd();

                JavaScriptSerializer js = new JavaScriptSerializer();
                js.MaxJsonLength = int.MaxValue;

                // The reply must be a JSON object. A missing "status" leaves it empty, so the
                // default case does nothing.
                var data1 = js.DeserializeObject(finalMessage) as Dictionary<string, object>;
                object data = new object();
                string status = string.Empty;

                if (data1.TryGetValue("status", out data))
                    status = data.ToString();
                switch (status)
                {
                    case "OK":
                        // On verify the "message" field is itself a JSON string and is parsed a
                        // second time. Only if that inner object has an "error" key are its value
                        // and the whole object stored for the caller, and the window closed.
                        if (iVerfy == VERIFY)
                        {
                            string strMessage = string.Empty;
                            if (data1.TryGetValue("message", out data))
                            {
                                strMessage = data.ToString();
                            }
                            if (!string.IsNullOrEmpty(strMessage))
                            {
                                Dictionary<string, object> data2 = js.DeserializeObject(strMessage) as Dictionary<string, object>;
                                if (data2.TryGetValue("error", out data))
                                {
                                    App.sRetun2FA = data.ToString();
                                    App.oReturn2FA = data2;
                                    this.Close();
                                }
                            }
                        }
                        else if (iVerfy == RESEND)
                        {
                            string strMessage = string.Empty;
                            if (data1.TryGetValue("message", out data))
                            {
                                strMessage = data.ToString();
                            }
                            // Exact text match: any other resend message shows nothing.
                            if (strMessage == "Resent the passcode")
                                DisplayUItext("Verification code sent successfully", 2);
                        }

                        break;
                    case "UNAUTHORIZED":
                        // Same wording as the local validation failure, so a wrong code and a
                        // malformed code look alike to the user.
                        DisplayUItext("      Enter a valid verification code", 1);
                        break;
                    default:
                        break;
                }
            }
            catch (WebException ex)
            {
                try
                {
                    // ex.Response is null when no reply came, for example on a timeout. The
                    // resulting NullReferenceException is caught at the outer catch, which logs it
                    // and closes the window.
                    using (Stream stream = ex.Response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string status = string.Empty;
                        string strErrorMessage = string.Empty;
                        try
                        {
                            string response = reader.ReadToEnd();

                            JavaScriptSerializer js = new JavaScriptSerializer();
                            js.MaxJsonLength = int.MaxValue;
                            var data1 = js.DeserializeObject(response) as Dictionary<string, object>;
                            object data = new object();

                            // "status" is read first; the body is then parsed again as RootObject
                            // to take the first error description. If "errors" is missing,
                            // FirstOrDefault throws; the catch below logs it, and status keeps its
                            // value for the switch.
                            if (data1.TryGetValue("status", out data))
                            {
                                status = data.ToString();

                                RootObject errorReply = js.Deserialize<RootObject>(response);
                                strErrorMessage = errorReply.errors.FirstOrDefault()?.description;

                            }
                        }
                        catch (Exception exd)
                        {
                            TalnoVikLog.WriteLogFile("2FA : Exception at WebException(2FALogin) " + exd);
                        }
                        // A body that failed to parse leaves status empty, which falls to the
                        // default generic message.
                        switch (status)
                        {
                            case "UNAUTHORIZED":
                                DisplayUItext("      Enter a valid verification code", 1);
                                TalnoVikLog.WriteLogFile("2FA : Authentication UI : " + strErrorMessage);
                                break;
                            case "INTERNAL_SERVER_ERROR":
                                DisplayUItext("An error occurred. Try again later.", 1);
                                TalnoVikLog.WriteLogFile("2FA : Authentication UI : " + strErrorMessage);
                                break;
                            case "BAD_REQUEST":
                                // Only this exact description reveals the two "not enabled"
                                // labels; any other BAD_REQUEST changes nothing on screen.
                                if (strErrorMessage == "2FA not enabled for this account")
                                {
                                    ForgotPasswordButton.Visibility = Visibility.Hidden;
                                    error2fa1Dis.Visibility = Visibility.Visible;
                                    error2fa2Dis.Visibility = Visibility.Visible;
                                }
                                break;
                            // No message is shown and nothing is logged for this status.
                            case "FORBIDDEN":
                                break;
                            default:
                                DisplayUItext("An error occurred. Try again.", 1);
                                TalnoVikLog.WriteLogFile("2FA : Authentication UI default case : " + strErrorMessage);
                                break;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // Closes without setting App.sRetun2FA, so the caller sees whatever value it
                    // held before.
                    TalnoVikLog.WriteLogFile("2FA : HttpWebResponseHandler : " + iVerfy + " Exception " + ex2);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Catches non-web failures, such as an unexpected reply shape in the success path,
                // then logs them and closes the window.
                TalnoVikLog.WriteLogFile("2FA : WebException UI : " + ex);
                Close();
            }
        }

        /// <summary>
        /// Shapes that JavaScriptSerializer fills from the error body; the lowercase property names
        /// match the JSON keys.
        /// </summary>
        public class Error
        {
            public string description { get; set; }
        }

        /// <summary>
        /// Only "errors" is read in this window; the other properties just receive the remaining
        /// keys of the error body.
        /// </summary>
        public class RootObject
        {
            public string status { get; set; }
            public int code { get; set; }
            public int errorsCount { get; set; }
            public List<Error> errors { get; set; }
        }

        #endregion

        #region Mouse event
        private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover handlers change the override cursor only while the window's own Cursor is
            // not Wait.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left-button press anywhere on the window drag it.
            DragMove();

        }

        private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shows the hover version of the close icon while the close item has focus; LostFocus
            // restores the normal one.
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }
        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }
        private void helpToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
            // Swaps in the alternate help icon while the pointer is over the help item.
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/helpicon@1x.png", UriKind.Relative));
        }
        private void helpToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Resets the cursor and shows the focus version of the help icon; LostFocus restores the
        /// hover one.
        /// </summary>
        private void helpToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help.png", UriKind.Relative));
        }
        private void helpToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/helpicon@1x.png", UriKind.Relative));
        }
        private void menu2_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        private void menu2_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void VerifyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void VerifyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void CancelButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void CancelButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ResendCodeButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Darker shade while hovered; MouseLeave sets a lighter one. The sender must be a
            // Label, since the cast result is used directly.
            var resendButtoncolor = (Color)ColorConverter.ConvertFromString("#145F8E");
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as Label).Foreground = new SolidColorBrush(resendButtoncolor);
            }
        }

        private void ResendCodeButton_MouseLeave(object sender, MouseEventArgs e)
        {
            var resendButtoncolor = (Color)ColorConverter.ConvertFromString("#358db3");
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                (sender as Label).Foreground = new SolidColorBrush(resendButtoncolor);
            }
        }
        #endregion
        private void otp2fav_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        private void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page with the system's default handler for the link.
            Process.Start(HelpTool_Link);
        }

        private void xToolStripMenuItem_Click_1(object sender, RoutedEventArgs e)
        {

        }
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                // Tag holds the placeholder text, so it is cleared before the pasted text appears.
                otp2fav.Tag = "";
                otp2fav.Paste();
            }
        }

        private void contextMenu2faShow(object sender, RoutedEventArgs e)
        {
            if (otp2fav.Password != "")
            {
                Clipboard.ContainsText();
            }

        }

        private void otp2fav_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before the key edits the box. A length of 1 therefore means
            // Delete or Backspace will empty it, and the "Enter Code" placeholder comes back. Any
            // other key clears the placeholder.
            if ((e.Key == Key.Delete || e.Key == Key.Back))
            {
                if (otp2fav.Password.Length <= 1)
                {
                    otp2fav.Tag = "Enter Code";
                }
            }
            else
            {
                otp2fav.Tag = "";
            }
        }
        #endregion
    }
}
