using System;
using System.Windows;

namespace ObriTo
{
    public partial class RPCMessageBox
    {
        /// <summary>
        /// Shows a box that sits in no window in a window of its own over parent while show runs
        /// one of its show methods, which return once a button hides the box.
        /// </summary>
        internal static bool ShowInWindow(Window parent, RPCMessageBox box, Func<bool> show)
        {
            Window host = new Window
            {
                Content = box,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (parent != null && parent.IsVisible)
            {
                host.Owner = parent;
                host.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            host.Show();
            bool result = show();
            host.Close();
            return result;
        }
    }
}
