using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Tells the viewer about the remote computer's version: type "1" (pipe message 2000) its
    /// update is under way, and message 1999 closes the window; type "2" (2001) it runs an old
    /// version that has to be updated on that computer.
    /// </summary>
    public partial class PartnerUpgrade : Window
    {
        public PartnerUpgrade(string type, string hostDesc)
        {
            InitializeComponent();
            HostText.Text = hostDesc;
            HostText.ToolTip = hostDesc;
            if (type == "1")
                MessageText.Text = "The remote computer is being updated to the latest version. The session resumes when the update is done.";
            else
                MessageText.Text = "The remote computer runs an older version. Update it on that computer to use all features.";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
