using System;
using System.Windows;
using System.Windows.Threading;

namespace RPCViewerDnDUtility.CommonClasses
{
    public class CommonUtilityFunctions
    {
        /// <summary>
        /// Shows a message box over parent (or on its own when parent is null) on the window's
        /// thread, so a transfer thread may call it too. True when the user chose Yes or OK.
        /// </summary>
        public static bool ShowMsgBox(Window parent, string displayString, MessageBoxButton buttons, string header)
        {
            Dispatcher dispatcher = parent != null ? parent.Dispatcher : Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                return (bool)dispatcher.Invoke(new Func<bool>(() => ShowMsgBox(parent, displayString, buttons, header)));
            }
            MessageBoxResult result = parent != null ? MessageBox.Show(parent, displayString, header, buttons)
                                                     : MessageBox.Show(displayString, header, buttons);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }
    }
}
