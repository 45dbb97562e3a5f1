/*
 * A dialog that lists account names taken from a space-separated string and records the one the
 * user picks. Both OK handlers store the selected item's text, or show a prompt when nothing is
 * selected. Either way the window then closes. The caller reads the choice through
 * GetSelectedAccName after the dialog has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for SelectAccountNames.xaml
    /// </summary>
    public partial class SelectAccountNames : Window
    {
        string m_selectedAccName = "";

        #region Event Handlers

        /// <summary>
        /// If nothing is selected, the stored name keeps its earlier value, because the dialog
        /// closes right after the prompt.
        /// </summary>
        private void rpcMsgOk_Click(object sender, RoutedEventArgs e)
        {
            if (userNamesListView.SelectedIndex == -1)
            {
				RPCMessageBox.ShowHandlerDialog("Please select an account name, "
                    + "with which you want to login"
                    , 1
                    , "CalvaBex Confirmation");
            }
            else
            {
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            Close();
        }

        
        private void rpcMsgCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
		
		public void GetSelectedAccName(ref string selAccName)
        {
            selAccName = m_selectedAccName;
        }

        public SelectAccountNames(string userNames)
        {
            InitializeComponent();
            
            PopulateUserNames(userNames);
        }

        public void PopulateUserNames(string usernames)
        {
            // The last token is never inserted. So "u1 u2 " with a trailing space splits into u1,
            // u2 and an empty token, and the list shows u1 and u2.
            string[] userName = usernames.Split(" ".ToCharArray());
            if (userName.Length != 0)
            {
                for (int iLoop = 0; iLoop < (userName.Length - 1); iLoop++)
                {
					userNamesListView.Items.Insert(iLoop, userName[iLoop]);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Same as rpcMsgOk_Click, but with the EventArgs signature and with the prompt from
        /// CommonUtilityFunctions shown over this window.
        /// </summary>
        private void unSelectBtn_Click(object sender, EventArgs e)
        {
            if (userNamesListView.SelectedIndex == -1)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Please select an account name, "
                    + "with which you want to login", 1, "");

            }
			else
            {
                m_selectedAccName = userNamesListView.SelectedItem.ToString();
            }
            Close();
        }
		
        private void unSelectCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void xToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

		
    }
}
