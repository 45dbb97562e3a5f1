using System.Windows;

namespace RPCPrintServer
{
    /// <summary>
    /// Interaction logic for PrintProgress.xaml: shown while a print job is written.
    /// </summary>
    public partial class PrintProgress : Window
    {
        public PrintProgress()
        {
            InitializeComponent();
        }
    }
}
