using System.ComponentModel;

namespace ObriTo.ViewModels
{
    /// <summary>The feedback form's data: the signed-in user and the error line it shows.</summary>
    public class RPCSendFeedback : INotifyPropertyChanged
    {
        private readonly string userName;
        private string errorText = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public RPCSendFeedback(string strUserName)
        {
            userName = strUserName;
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("ErrorText"));
            }
        }
    }
}
