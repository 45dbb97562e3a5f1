using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Principal;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for HelpDeskAuthenticatePopUp.xaml
    /// </summary>
    public partial class HelpDeskAuthenticatePopUp : Window
    {
        private IniFile ini = new IniFile("RPCSettings.ini");
        System.Windows.Threading.DispatcherTimer Timer;
        Int32 time = 10;
        string TechName = string.Empty;

        public HelpDeskAuthenticatePopUp()
        {
            InitializeComponent();
            // Holds -1 until the user answers. The final value is 1 for Yes, and 0 for No or
            // timeout.
            ini.Write("AuthenticateHost", "-1", "General Settings"); 
            // The name is stored percent-encoded. An empty or missing value shows "Technician".
            TechName = Uri.UnescapeDataString(ini.Read("AssigneeName", "Helpdesk")) != string.Empty ? Uri.UnescapeDataString(ini.Read("AssigneeName", "Helpdesk")) : "Technician";
            // Names over 13 characters become 10 characters plus "...", so at most 13 are shown. A
            // 20-character name becomes 13, and names of 11 to 13 characters are kept whole.
            if (TechName.Length > 13)
            {
                TechName = TechName.Substring(0, 10) + "...";
            }
            TechnicianName.Text = TechName +" would like to access your desktop. \nDo you wish to allow access?";           

            // Ticks once a second from 10, so with no answer access is denied after about ten
            // seconds.
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(1);               
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();

            // Anchors the window to the bottom-right corner of the work area, using the fixed 360
            // by 180 size from the XAML.
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = (workingArea.Right - this.Width);
            this.Top = (workingArea.Bottom - this.Height);            
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            time -= 1;
            CountDownTimer.Text = time.ToString();
            if (time == 0)
            {
                ini.Write("AuthenticateHost", "0", "General Settings"); 
                Timer.Stop();
                this.Close();
            }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("AuthenticateHost", "1", "General Settings");
            Timer.Stop();
            this.Close();
        }

        private void Yes_MouseEnter(object sender, MouseEventArgs e)
        {
            // Leaves the wait cursor in place while one is shown.
            if (this.Cursor != Cursors.Wait)
             {
                 Mouse.OverrideCursor = Cursors.Hand;
             }
        }

        private void Yes_MouseLeave(object sender, MouseEventArgs e)
        {
            if ( this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("AuthenticateHost", "0", "General Settings");
            Timer.Stop();
            this.Close();
        }

        private void No_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void No_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }                     
        }
    }
}
