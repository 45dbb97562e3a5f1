using System.Windows;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace ObriTo.Common
{
    /// <summary>
    /// Bindable machine name and ID. Each setter raises PropertyChanged even when the value is
    /// unchanged.
    /// </summary>
    class WolMachineDetails : System.ComponentModel.INotifyPropertyChanged
    {
        private string _machineName = "";
        private string _machineID = "";
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                _machineName = value;
                // The string must match the property name exactly or bound targets will not
                // refresh.
                OnPropertyChanged("MachineName");
            }
        }

        public string MachineID
        {
            get
            {
                return _machineID;
            }
            set
            {
                _machineID = value;
                OnPropertyChanged("MachineID");
            }
        }
    }
}

namespace ObriTo
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }

    public enum BalloonTipIcon
    {
        None,
        Info,
        Warning,
        Error,
    }
}
