using System.Windows;
using System.Windows.Controls;

namespace ObriTo.Common
{
    /// <summary>
    /// Attached property that mirrors a PasswordBox's Password into a bindable string, because
    /// Password itself is not a dependency property and cannot be bound directly.
    /// </summary>
    public class BoundPasswordBox
    {
        private static bool _updating = false;

        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(BoundPasswordBox),
                new FrameworkPropertyMetadata(null, OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pwdBox = d as PasswordBox;
            if (pwdBox != null)
            {
                // Detached before Password is written so the write does not echo back through
                // PasswordChanged. It is reattached at the end, and removing first keeps at most
                // one handler per box.
                pwdBox.PasswordChanged -= PasswordChanged;
            }
            if (e.NewValue != null)
            {
                // While PasswordChanged is pushing the box's own text out, the box already holds
                // this value, so it is not written back.
                if (!_updating)
                {
                    pwdBox.Password = e.NewValue.ToString();
                }
            }
            else
            {
                pwdBox.Password = string.Empty;
            }
            pwdBox.PasswordChanged += PasswordChanged;

        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox PassworBox = sender as PasswordBox;
            // The flag is static and shared by every bound box. It is true only for the length of
            // this synchronous SetBoundPassword call.
            _updating = true;
            SetBoundPassword(PassworBox, PassworBox.Password);
            _updating = false;
        }
    }
}
