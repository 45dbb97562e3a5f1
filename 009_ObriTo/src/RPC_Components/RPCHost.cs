/*
 * Holds a user's credentials and new-user flag, and opens SetupUnattendedAccess windows owned by a
 * caller's window in several modes. SetupRPCHost and ShowRemoteAccessDetails show the window as a
 * modal dialog, dimming the owner until it closes. The two other methods only set the owner and
 * call a start method on the window, without showing it as a dialog.
 */
using System.Windows;

namespace ObriTo.RPC_Components
{
    internal class RPCHost
    {
        public string m_userName;
        public string m_password;
        public string m_hostDesc;
        public bool m_isNewUser;

        public RPCHost(string username, string password, bool isNewUser)
        {
            m_userName = username;
            m_password = password;
            m_hostDesc = "";
            m_isNewUser = isNewUser; 
        }

        /// <summary>
        /// Always returns 0, whatever the dialog's outcome; LoggedIn is passed on as the fourth
        /// constructor argument.
        /// </summary>
        public int SetupRPCHost(System.Windows.Window parentWnd, bool LoggedIn = false)
        {
            SetupUnattendedAccess setupUnattendedAccess = new SetupUnattendedAccess(true, m_isNewUser,false,LoggedIn);
            setupUnattendedAccess.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            setupUnattendedAccess.Owner = parentWnd;
            setupUnattendedAccess.ResizeMode = ResizeMode.NoResize;
            setupUnattendedAccess.Margin = parentWnd.Margin;
            setupUnattendedAccess.ShowInTaskbar = false;
            // ShowDialog blocks until the dialog closes, so the parent stays at 0.7 opacity for
            // exactly that time and is restored on the next line.
            parentWnd.Opacity = 0.7;
            setupUnattendedAccess.ShowDialog();
            parentWnd.Opacity  = 1;
            return 0;
        }

        /// <summary>
        /// Same dialog setup as SetupRPCHost, but with different constructor flags and no return
        /// value.
        /// </summary>
        public void ShowRemoteAccessDetails(Window parentWnd) 
        {
            // create a new window altogether, and show the access code and disable button here.
            SetupUnattendedAccess setupUnattendedAccess = new SetupUnattendedAccess(false, m_isNewUser,true);
            setupUnattendedAccess.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            setupUnattendedAccess.Owner = parentWnd;
            setupUnattendedAccess.ResizeMode = ResizeMode.NoResize;
            setupUnattendedAccess.Margin = parentWnd.Margin;
            setupUnattendedAccess.ShowInTaskbar = false;
            parentWnd.Opacity = 0.7;
            setupUnattendedAccess.ShowDialog();
            parentWnd.Opacity = 1;
        }

        /// <summary>
        /// Makes no ShowDialog call; logout and disable, both false by default, go straight to
        /// StartEnableRemoteAccess.
        /// </summary>
        public void ShowRemoteAccessDetailsForAuto(Window parentWnd, bool logout = false, bool disable = false)
        {
            SetupUnattendedAccess setupUnattendedAccess = new SetupUnattendedAccess(false, m_isNewUser, true);
            setupUnattendedAccess.Owner = parentWnd;
            setupUnattendedAccess.StartEnableRemoteAccess(true, logout, disable);
        }

        public void ShowRemoteAccessDetailsForPasswordChange(Window parentWnd)
        {
            // create a new window altogether, and show the access code and disable button here.
            SetupUnattendedAccess setupUnattendedAccess = new SetupUnattendedAccess(false, m_isNewUser, true);            
            // If assigning the owner throws, the window falls back to having no owner, so the
            // password-change step still runs.
            try
            {
                setupUnattendedAccess.Owner = parentWnd;
            }
            catch(System.Exception)
            {
                setupUnattendedAccess.Owner = null;
            }
            setupUnattendedAccess.StartDisableRemoteAccessPasswordChange();
        }    
    }
}
