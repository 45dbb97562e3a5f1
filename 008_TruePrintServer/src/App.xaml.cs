using System.Threading;
using System.Windows;
using TruePrintServer;

namespace RPCPrintServer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string dataPath = string.Empty;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Read before the first log line: LogWriter takes its folder from dataPath once.
            dataPath = new IniFile("Path.INI").Read("path", "Path");
            Listener listener = new Listener();
            // PipeThread creates the PrintProgress window, so it runs on an STA thread.
            Thread pipeThread = new Thread(listener.PipeThread) { IsBackground = true };
            pipeThread.SetApartmentState(ApartmentState.STA);
            pipeThread.Start(this);
        }
    }
}
