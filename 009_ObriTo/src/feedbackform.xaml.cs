/*
 * Code-behind for the feedback window. It binds a RPCSendFeedback view model, built from the user
 * name, as the data context once the window loads, and handles focus, typing and hover events.
 * Each of the three input fields shows a companion element while it has focus and hides it when
 * focus leaves.
 */
using ObriTo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for FeedbackForm.xaml
    /// </summary>
    public partial class FeedbackForm : Window
    {
        /// <summary>
        /// Created only by the user-name constructor, which must be used when
        /// fbUsername_TextChanged can fire, since that handler writes to this object.
        /// </summary>
        private RPCSendFeedback feedBackVm = null;
        public FeedbackForm()
        {
            InitializeComponent();
        }

        public FeedbackForm(String strUserName)
        {
            InitializeComponent();
            feedBackVm = new RPCSendFeedback(strUserName);
        }

        private void FeedBackFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigned on Loaded rather than in the constructor, so bindings resolve against the
            // view model only from this point.
            this.DataContext = feedBackVm;
        }

        private void fbClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();          
        }

        private void fbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in the user name clears any error shown through ErrorText.
            feedBackVm.ErrorText = "";
        }

        private void fbUsername_LostFocus(object sender, RoutedEventArgs e)
        {          
            // Hidden rather than Collapsed keeps the element's layout space, so the form does not
            // shift as focus moves.
            fbUsername1.Visibility = System.Windows.Visibility.Hidden;            
        }
        private void fbContactNo_LostFocus(object sender, RoutedEventArgs e)
        {           
            fbContactNo1.Visibility = System.Windows.Visibility.Hidden;            
        }
        private void fbMsg_LostFocus(object sender, RoutedEventArgs e)
        {
            fbMsg1.Visibility = System.Windows.Visibility.Hidden;            
        }
        private void fbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            fbUsername1.Visibility = System.Windows.Visibility.Visible;
        }
        private void fbContactNo_GotFocus(object sender, RoutedEventArgs e)
        {
            fbContactNo1.Visibility = System.Windows.Visibility.Visible;
        }
        private void fbMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            fbMsg1.Visibility = System.Windows.Visibility.Visible;
        }

        private void CloseMenuStripItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps in the hover image from the application's resources; MouseLeave puts the
            // normal image back.
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void CloseMenuStripItem_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
        }        
    }
}
