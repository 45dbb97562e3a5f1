/*
 * A topmost popup, kept off the taskbar and centered horizontally on the primary screen, that
 * hides itself on close, brings back any open MainWindow on request, and shows a hand cursor on
 * hover.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for FileTransferPopup.xaml
    /// </summary>
    public partial class FileTransferPopup : Window
    {
        public FileTransferPopup()
        {
            InitializeComponent();

            //set start position for window
            double width = this.Width;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // Uses the declared Width, so a 1920-wide screen and a 400-wide window give Left 760.
            this.Left = (screenWidth / 2) - (width / 2);
            this.ShowInTaskbar = false;
            this.Topmost = true;
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            // Hiding rather than closing keeps this instance alive so it can be shown again.
            Visibility = Visibility.Hidden;
        }

        private void KnowMore_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (Window window in Application.Current.Windows)
            {
                // Exact type match, so subclasses of MainWindow are skipped.
                if (window.GetType() == typeof(MainWindow))
                {
                    (window as MainWindow).MainGrid.Visibility = Visibility.Visible;
                    (window as MainWindow).ShowInTaskbar = true;
                    (window as MainWindow).Owner = this;
                    if ((window as MainWindow).WindowState == WindowState.Minimized )
                    {
                        (window as MainWindow).WindowState = WindowState.Normal;
                    }
                }
            }
        }
        
        private void ShowHand(object sender, MouseEventArgs e)
        {
            // Checks this window's own Cursor, but sets the application-wide override.
            if (Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
    }
}
