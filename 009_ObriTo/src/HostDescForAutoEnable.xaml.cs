using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Asks for a new name for this computer when setting it up for unattended access fails on
    /// its name. message tells the caller how it ended: "success" (computerName holds the new
    /// name) or "cancel".
    /// </summary>
    public partial class HostDescForAutoEnable : Window
    {
        public string message = string.Empty;
        public string computerName = string.Empty;

        public HostDescForAutoEnable(string lastComputerName, string error)
        {
            InitializeComponent();
            ComputerNameBox.Text = lastComputerName;
            ErrorText.Text = error;
            ComputerNameBox.SelectAll();
            ComputerNameBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string name = ComputerNameBox.Text.Trim();
            string error = AccessRules.HostDescError(name);
            if (error != string.Empty)
            {
                ErrorText.Text = error;
                return;
            }
            computerName = name;
            message = "success";
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ComputerNameBox_KeyDown(object sender, KeyEventArgs e)
        {
            ErrorText.Text = string.Empty;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (message != "success")
                message = "cancel";
        }
    }
}
