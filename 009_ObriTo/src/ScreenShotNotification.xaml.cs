using System.Windows;
using System.Windows.Media;

namespace ObriTo.Notification
{
    /// <summary>
    /// A toast in the lower right corner of the work area with the message of a pipe message
    /// (2003); the main window closes it after its timer runs out.
    /// </summary>
    public partial class ScreenShotNotification : Window
    {
        public ScreenShotNotification(string title, string text, NotificationType notificationType, bool bCustomMessage = false)
        {
            InitializeComponent();
            // A custom message is shown as it is; otherwise the title heads it.
            TitleText.Text = bCustomMessage ? string.Empty : title;
            TitleText.Visibility = bCustomMessage ? Visibility.Collapsed : Visibility.Visible;
            MessageText.Text = text;
            if (notificationType == NotificationType.Error)
                MessageText.Foreground = Brushes.Red;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - Width;
            Top = workArea.Bottom - Height;
        }
    }
}
