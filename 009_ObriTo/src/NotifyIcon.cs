/*
 * Wraps a Windows Forms tray icon in a WPF FrameworkElement so it can sit in XAML: tray mouse
 * input is re-raised as routed events, and Text and Visibility changes are copied onto the tray
 * icon. InitializeNotifyIcon builds the tray icon and its context menu once, sets the
 * enable/disable item from values in RPCSettings.ini, and starts a background thread that waits on
 * a named system event to forget the proxy settings window. Most menu clicks invoke public
 * EventHandler fields that the host assigns, so these must be set before the user can click. Other
 * items open web pages in the default browser, some with a token and topic read from the ini file.
 * The host drives icon, tooltip and item visibility through UpdateNotifyIcon and the Show/Hide
 * methods, and the tray icon is disposed when the dispatcher shuts down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Forms = System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using Image = System.Drawing.Image;
using FontStyle = System.Drawing.FontStyle;

namespace ObriTo
{
    /// <summary>
    /// Text written as content inside the element in XAML becomes the Text property, which
    /// OnPropertyChanged copies to the tray tooltip once the icon exists.
    /// </summary>
    [ContentProperty("Text")]
    [DefaultEvent("MouseDoubleClick")]
    public class NotifyIcon : FrameworkElement, IAddChild
    {
        /// <summary>
        /// Bubbling routed events raised by OnRaiseEvent from this element when the tray icon
        /// reports mouse input; handlers attach through MouseClick, MouseDoubleClick, MouseDown1
        /// and MouseUp1.
        /// </summary>
        public static readonly RoutedEvent MouseDownEvent = EventManager.RegisterRoutedEvent(
            "MouseDown",
            RoutingStrategy.Bubble,
            typeof(MouseButtonEventHandler),
            typeof(NotifyIcon));

        public static readonly RoutedEvent MouseUpEvent = EventManager.RegisterRoutedEvent(
            "MouseUp",
            RoutingStrategy.Bubble,
            typeof(MouseButtonEventHandler),
            typeof(NotifyIcon));

        public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent(
            "MouseClick",
            RoutingStrategy.Bubble,
            typeof(MouseButtonEventHandler),
            typeof(NotifyIcon));

        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "MouseDoubleClick",
            RoutingStrategy.Bubble,
            typeof(MouseButtonEventHandler),
            typeof(NotifyIcon));

        /// <summary>
        /// Read only by the one-argument ShowBalloonTip, which copies these three values onto the
        /// tray icon just before showing the tip.
        /// </summary>
        public static readonly DependencyProperty BalloonTipIconProperty = DependencyProperty.Register(
           "BalloonTipIcon", typeof(BalloonTipIcon), typeof(NotifyIcon));

        public static readonly DependencyProperty BalloonTipTextProperty = DependencyProperty.Register(
           "BalloonTipText", typeof(string), typeof(NotifyIcon));

        public static readonly DependencyProperty BalloonTipTitleProperty = DependencyProperty.Register(
           "BalloonTipTitle", typeof(string), typeof(NotifyIcon));

        /// <summary>
        /// After initialization, each change is copied to the tray tooltip by OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(NotifyIcon));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            "ShowTrayIcon", typeof(Visibility), typeof(NotifyIcon));

        /// <summary>
        /// Settings file shared by menu setup, UpdateNotifyIcon, IsRPCServiceRunning and
        /// DisableCalvaBexCService, keyed by pairs such as ServiceStarted / General Settings and
        /// Login / DesktopIconClick.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Host callbacks. The click handlers invoke them without a null check, so an unassigned
        /// one throws NullReferenceException when its item is used. openEvent and UpdateEvent
        /// receive the real sender and args; the others receive null, null.
        /// </summary>
        public EventHandler openEvent;
        public EventHandler enableDisableRPCEvent;
        public EventHandler closeEvent;
        public EventHandler SendErrorRPCEvent;
        public EventHandler PreferenceRPCEvent;
        public EventHandler UpdateEvent;
        /// <summary>
        /// Created lazily by InitializeNotifyIcon; every constructor calls it, so the members that
        /// use this field find it non-null.
        /// </summary>
        private Forms::NotifyIcon notifyIcon;
        /// <summary>
        /// Gates OnPropertyChanged, so property changes made before the tray icon exists are not
        /// copied to it.
        /// </summary>
        private bool initialized;
        private Forms::ContextMenuStrip TrayIconContextMenu;
        private ToolStripMenuItem CloseMenuItem;
        private ToolStripMenuItem WebHelpMenuItem;
        private ToolStripMenuItem OpenMenuItem;
        private ToolStripMenuItem SettingsMenuItem;
        private ToolStripMenuItem EnbleDisableMenuItem;
        private ToolStripMenuItem SendErrorReprtItem;
        private ToolStripMenuItem OpenCalvaBexWebsiteItm;
        private ToolStripMenuItem UpgradeNowMenuItem;
        private ToolStripMenuItem UpdateVersionMenuItem;
        private ToolStripMenuItem ProxySettingsMenuItem;
        private ToolStripSeparator TSP;
        private System.Threading.Thread proxyCloseWaitThread;
        /// <summary>
        /// Initial tooltip text. The state constructor sets it before InitializeNotifyIcon copies
        /// it; the default constructor leaves it empty.
        /// </summary>
        private string BaloonTipMessage = string.Empty;
        /// <summary>
        /// Holds the open proxy settings window. While it is non-null, further Proxy Settings
        /// clicks do nothing; only the wait thread clears it.
        /// </summary>
        private ProxySettings prs;
        /// <summary>
        /// Backs the Icon property, which is a plain string rather than a dependency property.
        /// </summary>
        private string _strImagePath = string.Empty;

        /// <summary>
        /// Used when the element is created from XAML. OnInitialized calls InitializeNotifyIcon
        /// again, but the null check there makes the second call a no-op.
        /// </summary>
        public NotifyIcon()
        {
            InitializeNotifyIcon();
        }
        /// <summary>
        /// Picks the tooltip and icon from a state value. LOGGED_IN, ERROR, NOT_IN_SESSION and
        /// IN_SESSION each get a tooltip, and any other value leaves it empty. LOGGED_IN and
        /// IN_SESSION get their own icons, and every other state, ERROR included, gets the offline
        /// icon.
        /// </summary>
        public NotifyIcon(int nState)
        {
            string strNotifyMessage = string.Empty;
            if (nState == (int)CalvaBex_Suite.RPC_STATE.LOGGED_IN)
            {
                strNotifyMessage = "Remote Access Enabled";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.ERROR)
            {
                strNotifyMessage = "Sign in CalvaBex";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.NOT_IN_SESSION)
            {
                strNotifyMessage = "Remote Access Disabled";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.IN_SESSION)
            {
                strNotifyMessage = "Remote Access In Session";
            }
            // Must come before InitializeNotifyIcon, which copies the message into the tooltip
            // only when it first creates the tray icon.
            BaloonTipMessage = strNotifyMessage;
            InitializeNotifyIcon();
            if (notifyIcon != null)
            {
                if (nState == (int)CalvaBex_Suite.RPC_STATE.LOGGED_IN)
                {                    
                    notifyIcon.Icon = FromImageSource("/Resources/ONLINE.ico");
                } else if(nState == (int)CalvaBex_Suite.RPC_STATE.IN_SESSION){
                    notifyIcon.Icon = FromImageSource("/Resources/INSESSION.ico");
                }else {                    
                    notifyIcon.Icon = FromImageSource("/Resources/OFFLINE.ico");
                } 
                // A Forms NotifyIcon starts hidden. This shows it whenever the element's
                // Visibility is Visible, which is the WPF default.
                notifyIcon.Visible = FromVisibility(Visibility);
            }
        }

        public void HideNotifyIcon()
        {
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Runs after XAML initialization. Subscribing to ShutdownStarted ensures the tray icon is
        /// disposed, which removes it from the notification area when the application ends.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeNotifyIcon();
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
        }

        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
        }

        /// <summary>
        /// The null check makes this idempotent: the constructor followed by OnInitialized still
        /// yields one icon, one menu and one wait thread.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            if (notifyIcon== null)
            {
                notifyIcon = new Forms::NotifyIcon();
                notifyIcon.Text = BaloonTipMessage;

                TrayIconContextMenu = new Forms::ContextMenuStrip();

                ///Start ProxySettings Close thread
                proxyCloseWaitThread = new System.Threading.Thread(WaitForProxyEvent);
                // It waits for good, so it must not keep the process alive.
                proxyCloseWaitThread.IsBackground = true;
                proxyCloseWaitThread.Start();

                CloseMenuItem = new ToolStripMenuItem();
                // Each image is loaded from an application resource; a missing resource throws
                // here and stops the rest of the setup.
                CloseMenuItem.Image = FromImageSourceToBitmap("/Resources/Exit.png");
                CloseMenuItem.Name = "CloseMenuItem";
                CloseMenuItem.Size = new System.Drawing.Size(152, 22);
                CloseMenuItem.Text = "E&xit";
                CloseMenuItem.Click += new System.EventHandler(CloseMenuItem_Click);



                WebHelpMenuItem = new ToolStripMenuItem();
                WebHelpMenuItem.Image = FromImageSourceToBitmap("/Resources/rpc-help-icon.png");
                WebHelpMenuItem.Name = "CalvaBexHelpMenuItem";
                WebHelpMenuItem.Size = new System.Drawing.Size(152, 22);
                WebHelpMenuItem.Text = "CalvaBex Help";
                WebHelpMenuItem.Click += new System.EventHandler(WebHelp_Click);

                UpgradeNowMenuItem = new ToolStripMenuItem();
                UpgradeNowMenuItem.Name = "UpgradeNowMenuItem";
                UpgradeNowMenuItem.Image = FromImageSourceToBitmap("/Resources/rpc_tray_upgrade.png");
                UpgradeNowMenuItem.Size = new System.Drawing.Size(152, 22);
                UpgradeNowMenuItem.Text = "Upgrade Now!";
                // Bold font derived from the drop-down's current font, so this item stands out in
                // the menu.
                UpgradeNowMenuItem.Font = new Font(UpgradeNowMenuItem.DropDown.Font, FontStyle.Bold);
                UpgradeNowMenuItem.Click += new System.EventHandler(UpgradeNow_Click);

                OpenMenuItem = new ToolStripMenuItem();
                OpenMenuItem.Name = "OpenMenuItem";
                OpenMenuItem.Image = FromImageSourceToBitmap("/Resources/OpencalvaBex.png");
                OpenMenuItem.Size = new System.Drawing.Size(152, 22);
                OpenMenuItem.Text = "Launch CalvaBex";
                OpenMenuItem.Font = new Font(OpenMenuItem.DropDown.Font, FontStyle.Bold);
                OpenMenuItem.Click += new System.EventHandler(OpenMenuItem_Click);

                SettingsMenuItem = new ToolStripMenuItem();
                SettingsMenuItem.Image = FromImageSourceToBitmap("/Resources/setting.png");
                SettingsMenuItem.Name = "SettingsMenuItem";
                SettingsMenuItem.Size = new System.Drawing.Size(152, 22);
                SettingsMenuItem.Text = "Preferences";
                SettingsMenuItem.Click += new System.EventHandler(SettingsMenuItem_Click);

                ProxySettingsMenuItem = new ToolStripMenuItem();
                ProxySettingsMenuItem.Name = "ProxySettingsMenuItem";
                ProxySettingsMenuItem.Image = FromImageSourceToBitmap("/Resources/proxysettingicon.png");
                ProxySettingsMenuItem.Size = new System.Drawing.Size(152, 22);
                ProxySettingsMenuItem.Text = "Proxy Settings";
                ProxySettingsMenuItem.Click += new System.EventHandler(ProxySettingsMenuItem_Click);

                EnbleDisableMenuItem = new ToolStripMenuItem();
                EnbleDisableMenuItem.Name = "EnbleDisableMenuItem";
                EnbleDisableMenuItem.Size = new System.Drawing.Size(152, 22);
                // The label reads Disable only when ServiceStarted is "1" and ServiceType is "2"
                // or "3"; every other combination reads Enable. For example, ServiceType "1" with
                // ServiceStarted "1" still shows Enable.
                if (IsRPCServiceRunning())
                {
                    if (ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            EnbleDisableMenuItem.Text = "Disable CalvaBex";
                            EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Disablecalvabex.png");
                        }
                        else
                        {
                            EnbleDisableMenuItem.Text = "Enable CalvaBex";
                            EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                        }
                    }
                    else
                    {
                        EnbleDisableMenuItem.Text = "Enable CalvaBex";
                        EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                    }
                }
                else
                {
                    EnbleDisableMenuItem.Text = "Enable CalvaBex";
                    EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                }
                // The item is forced visible only when Login is "true" and the user is App.IsUser
                // or App.IsSuperAdmin. When Login is "true" but neither flag is set, it keeps its
                // default visibility. Any other Login value hides it.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        EnbleDisableMenuItem.Visible = true;
                    }
                }
                else {
                    EnbleDisableMenuItem.Visible = false;
                }
                
                EnbleDisableMenuItem.Click += new System.EventHandler(EnableDisable_Click);

                SendErrorReprtItem = new ToolStripMenuItem();
                SendErrorReprtItem.Name = "SendErrorReprtItem";
                SendErrorReprtItem.Image = FromImageSourceToBitmap("/Resources/Send-error-report.png");
                SendErrorReprtItem.Size = new System.Drawing.Size(152, 22);
                SendErrorReprtItem.Text = "Send Error Report";
                SendErrorReprtItem.Click += new System.EventHandler(SendErrorReport_Click);

                OpenCalvaBexWebsiteItm = new ToolStripMenuItem();
                OpenCalvaBexWebsiteItm.Name = "OpenCalvaBexWebsiteItm";
                OpenCalvaBexWebsiteItm.Image = FromImageSourceToBitmap("/Resources/Access-from-web.png");
                OpenCalvaBexWebsiteItm.Size = new System.Drawing.Size(152, 22);
                OpenCalvaBexWebsiteItm.Text = "CalvaBex Web Access";
                OpenCalvaBexWebsiteItm.Click += new System.EventHandler(OpenWebsiteLink_Click);

                UpdateVersionMenuItem = new ToolStripMenuItem();
                UpdateVersionMenuItem.Name = "CheckForUpdateItm";
                // Reuses the web access image.
                UpdateVersionMenuItem.Image = FromImageSourceToBitmap("/Resources/Access-from-web.png");
                UpdateVersionMenuItem.Size = new System.Drawing.Size(152, 22);
                UpdateVersionMenuItem.Text = "Check for updates";
                UpdateVersionMenuItem.Click += new System.EventHandler(CheckForUpdate_Click);

                TSP = new ToolStripSeparator();

                // Layout is suspended while the items are added and resumed at the end, so the
                // strip does not re-lay itself out after each addition.
                TrayIconContextMenu.SuspendLayout();

                // Resulting order: Launch, Upgrade Now, separator, Web Access, separator,
                // Enable/Disable, Preferences, Proxy Settings, separator, Help, separator, Send
                // Error Report, separator, Check for updates, separator, Exit.
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { OpenMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { UpgradeNowMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.Add(new ToolStripSeparator());
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { OpenCalvaBexWebsiteItm });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.Add(new ToolStripSeparator());
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { EnbleDisableMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { SettingsMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { ProxySettingsMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.Add(new ToolStripSeparator());
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { WebHelpMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.Add(new ToolStripSeparator());
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { SendErrorReprtItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TrayIconContextMenu.Items.Add(new ToolStripSeparator());
                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { UpdateVersionMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                TrayIconContextMenu.Items.Add(new ToolStripSeparator());

                TrayIconContextMenu.Items.AddRange(new ToolStripItem[] { CloseMenuItem });
                TrayIconContextMenu.Name = "TrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                // Passing false skips an immediate layout pass; the strip lays itself out when it
                // is next shown.
                TrayIconContextMenu.ResumeLayout(false);
                
                // The Forms icon opens this strip on right-click by itself. The mouse handlers
                // below forward input to the host and to the routed events.
                notifyIcon.ContextMenuStrip = TrayIconContextMenu;
                notifyIcon.MouseDown += OnMouseDown;
                notifyIcon.MouseUp += OnMouseUp;
                notifyIcon.MouseClick += OnMouseClick;
                notifyIcon.MouseDoubleClick += OnMouseDoubleClick;

                // From here on, Text and Visibility changes reach the tray icon through
                // OnPropertyChanged.
                initialized = true;
            }
        }

        /// <summary>
        /// Closing is delegated entirely to the host through closeEvent.
        /// </summary>
        private void CloseMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            closeEvent(null, null);
        }
        /// <summary>
        /// When Login is "true", builds a form-encoded query from token (ViewerAT under AT), topic
        /// (the AT value keyed by the trimmed username) and op=tailorplan, then opens it in the
        /// default browser; otherwise it opens the login page. For example, a token of "a b" is
        /// sent as "a+b". Any exception is logged, and the login page is opened instead.
        /// </summary>
        private void AddComputer_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    IniFile Ini = new IniFile("RPCSettings.ini");
                    string token = Ini.Read("ViewerAT", "AT");
                    string UserName = ini.Read("Username", "DesktopIconClick");
                    string topic = Ini.Read(UserName.Trim(), "AT");
                    string param = "";
                    param += HttpUtility.UrlEncode("token")
                          + "=" + HttpUtility.UrlEncode(token)
                          + "&" + HttpUtility.UrlEncode("topic")
                          + "=" + HttpUtility.UrlEncode(topic)
                          + "&" + HttpUtility.UrlEncode("op")
                          + "=" + HttpUtility.UrlEncode("tailorplan");
                    // On .NET Framework, Process.Start with a URL hands it to the shell, which
                    // opens the default browser.
                    System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/auto?" + param);
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
                }
            }catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception on AddComputer_Click: " + ex.ToString());
                System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
            }
        }
        private void WebHelp_Click(System.Object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.remote-desk.example/help/windows/default.htm");
        }
        /// <summary>
        /// Collapses the window, then shows it modally, centered on the screen.
        /// </summary>
        private void ShowDialog1(Window window)
        {
            window.Visibility = Visibility.Collapsed;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        private void OnMouseDoubleClick(object sender, Forms::MouseEventArgs e)
        {
            // Opening the main window hides the Launch item, since the app is already shown.
            // ShowOpenCalvaBexButton brings it back.
            openEvent(sender, e);
            OpenMenuItem.Visible = false;
            RPCSuiteLog.WriteLogFile("From OnMouseDoubleClick---------");
            // After the host callback, re-raises the double-click as a routed event with click
            // count 0 on the primary mouse device.
            OnRaiseEvent(MouseDoubleClickEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }
        /// <summary>
        /// Same effect as a tray double-click, but it raises no routed event.
        /// </summary>
        public void OpenMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            openEvent(sender, e);
            OpenMenuItem.Visible = false;
            RPCSuiteLog.WriteLogFile("From OpenMenuItem_Click---------");
        }
        public void UpgradeNow_Click(System.Object sender, System.EventArgs e)
        {
            UpgradeAccount();
        }
        public void HideSeparator()
        {
            TSP.Visible = false;
        }
        public void ShowUpgradeMenu()
        {
            UpgradeNowMenuItem.Visible = true;
        }
        public void HideUpgradeMenu()
        {
            UpgradeNowMenuItem.Visible = false;
        }
        public void HideEnableNDisableMenu()
        {
            EnbleDisableMenuItem.Visible = false;
        }
        /// <summary>
        /// Shows the item only for App.IsUser or App.IsSuperAdmin. Unlike UpdateNotifyIcon, it does
        /// not consult the Login value.
        /// </summary>
        public void ShowEnableNDisableMenu()
        {
            if (App.IsUser || App.IsSuperAdmin)
            {
                EnbleDisableMenuItem.Visible = true;
            }
        }
        public void ShowAddComputers()
        {
        }
        public void HideAddComputers()
        {
        }
        public void ShowOpenCalvaBexButton()
        {
            OpenMenuItem.Visible = true;
            RPCSuiteLog.WriteLogFile("From ShowOpenCalvaBexButton---------");
        }
        public void HideOpenCalvaBexButton()
        {
            OpenMenuItem.Visible = false;
            RPCSuiteLog.WriteLogFile("From HideOpenCalvaBexButton---------");
        }
        /// <summary>
        /// Only hides the enable/disable item. A later UpdateNotifyIcon call shows it again if
        /// Login reads "true" for a permitted user.
        /// </summary>
        public void UpdateOnLogout()
        {
            EnbleDisableMenuItem.Visible = false;
        }
        private void SettingsMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            PreferenceRPCEvent(null, null);
        }
        /// <summary>
        /// Allows one proxy window at a time. The main window is minimized before the proxy window
        /// is shown. A failed cast of MainWindow, or a failure while building the window, is
        /// logged, and prs stays null so the next click tries again.
        /// </summary>
        private void ProxySettingsMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (prs == null)
                {
                    CalvaBexSuit mainWindow = (CalvaBexSuit)System.Windows.Application.Current.MainWindow;
                    mainWindow.WindowState = WindowState.Minimized;
                    prs = new ProxySettings();
                    prs.Show();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("ProxySettings : Exception during creating obj" + ex.Message);
            }
        }


        /// <summary>
        /// Opens or creates a named manual-reset event in the Global namespace. Each signal clears
        /// prs, so the next Proxy Settings click opens a fresh window. Failures to create the
        /// handle are retried one second apart, and the thread gives up after the fifth (i reaching
        /// 5). A ThreadAbortException ends the loop in either stage.
        /// </summary>
        private void WaitForProxyEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle proxyWindowCloseEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\_PROXYWINDOW_EVENT");
                    while (true)
                    {
                        try
                        {
                            proxyWindowCloseEvent.WaitOne();
                            // The event is manual-reset, so without this Reset the next WaitOne
                            // would return at once and the loop would spin.
                            proxyWindowCloseEvent.Reset();
                            prs = null;
                            GC.Collect();
                        }
                        catch (ThreadAbortException)
                        {
                            proxyWindowCloseEvent.Close();
                            return;
                        }
                        catch (Exception error)
                        {
                            RPCSuiteLog.WriteLogFile("ProxySettings : Exception at ProxyCloseEvent: " + error.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception excs)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("ProxySettings : Exception while creating Window close event (" + i + ") at WaitForWindowCloseEvent: " + excs.Message);
                    if (i >= 5)
                    {
                        break;
                    }
                }
            }
        }

        public void UpdateNotifyIcon(int nState)
        {
            // Each state sets a new icon below; the one it replaces is freed at the end.
            System.Drawing.Icon previousIcon = notifyIcon.Icon;
            // Visibility follows the same rule as in InitializeNotifyIcon and is rechecked on
            // every state change.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (App.IsUser || App.IsSuperAdmin)
                {
                    EnbleDisableMenuItem.Visible = true;
                }
            }
            else
            {
                EnbleDisableMenuItem.Visible = false;
            }
            // In LOGGED_IN the label switches to Disable only under the same
            // ServiceType/ServiceStarted condition used at startup; otherwise it keeps its current
            // text. DISABLED uses the online icon with a Disabled tooltip. Any value not listed
            // falls into the last branch, with the offline icon.
            if (nState == (int)CalvaBex_Suite.RPC_STATE.LOGGED_IN)
            {
                if (ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        EnbleDisableMenuItem.Text = "Disable CalvaBex";
                        EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Disablecalvabex.png");
                    }
                }
                notifyIcon.Icon = FromImageSource("/Resources/ONLINE.ico");
                notifyIcon.Text = "Remote Access Enabled";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.IN_SESSION)
            {
                notifyIcon.Icon = FromImageSource("/Resources/INSESSION.ico");
                notifyIcon.Text = "Remote Access In Session";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.ERROR)
            {
                EnbleDisableMenuItem.Text = "Enable CalvaBex";
                EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                notifyIcon.Icon = FromImageSource("/Resources/OFFLINE.ico");
                notifyIcon.Text = "Remote Access Disabled";
            }
            else if (nState == (int)CalvaBex_Suite.RPC_STATE.DISABLED)
            {
                EnbleDisableMenuItem.Text = "Enable CalvaBex";
                EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                notifyIcon.Icon = FromImageSource("/Resources/ONLINE.ico");
                notifyIcon.Text = "Remote Access Disabled";
            }
            else
            {
                EnbleDisableMenuItem.Text = "Enable CalvaBex";
                EnbleDisableMenuItem.Image = FromImageSourceToBitmap("/Resources/Enablecalvabex.png");
                notifyIcon.Icon = FromImageSource("/Resources/OFFLINE.ico");
                notifyIcon.Text = "Remote Access Disabled";
            }
            // Disposing only after the new icon is assigned means the tray never holds a disposed
            // icon. On first use the previous icon may be null.
            if (previousIcon != null)
                previousIcon.Dispose();
        }
        /// <summary>
        /// Only notifies the host. The label and image change later, through UpdateNotifyIcon.
        /// </summary>
        private void EnableDisable_Click(System.Object sender, System.EventArgs e)
        {
            enableDisableRPCEvent(null,null);
        }
        /// <summary>
        /// If the first attempt throws, the exception is logged and the same page is opened once
        /// more, this time without a catch.
        /// </summary>
        private void OpenWebsiteLink_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
            }catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception on OpenWebsiteLink_Click: " + ex.ToString());
                System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
            }
        }

        /// <summary>
        /// The flag is set before the callback so the update handler sees it. Exceptions, including
        /// the one from an unassigned UpdateEvent, are logged rather than rethrown.
        /// </summary>
        private void CheckForUpdate_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                App.bFromtray = true;
                UpdateEvent(sender, e);
            }catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception on CheckForUpdate_Click: " + ex.ToString());
            }
           
        }
        private void SendErrorReport_Click(System.Object sender, System.EventArgs e)
        {
            SendErrorRPCEvent(null, null);
        }
        private void OnMouseDown(object sender, Forms::MouseEventArgs e)
        {
            OnRaiseEvent(MouseDownEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }

        /// <summary>
        /// A right release calls ShowContextMenu, and a left release opens the app as a
        /// double-click does. A double-click therefore also invokes openEvent here, on its
        /// releases. The routed MouseUp event is raised for every button.
        /// </summary>
        private void OnMouseUp(object sender, Forms::MouseEventArgs e)
        {
            if (e.Button == Forms::MouseButtons.Right)
            {
                ShowContextMenu();
            }
            else if (e.Button == Forms::MouseButtons.Left)
            {
                openEvent(sender, e);
                OpenMenuItem.Visible = false;
                RPCSuiteLog.WriteLogFile("From OnMouseUp---------");
            }
            OnRaiseEvent(MouseUpEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }
        /// <summary>
        /// Uses the element's WPF ContextMenu, which is separate from TrayIconContextMenu, placing
        /// it at the mouse pointer. If no ContextMenu is set, it does nothing.
        /// </summary>
        public void ShowContextMenu()
        {
            if (this.ContextMenu != null)
            {
                ContextMenuService.SetPlacement(ContextMenu, PlacementMode.MousePoint);
                ContextMenu.IsOpen = true;
            }
        }
        /// <summary>
        /// Shows the window modally, centered on its owner.
        /// </summary>
        private void ShowDialog(System.Windows.Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void OnMouseClick(object sender, Forms::MouseEventArgs e)
        {
            OnRaiseEvent(MouseClickEvent, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, ToMouseButton(e.Button)));
        }

        /// <summary>
        /// Stamps the routed event onto the args and raises it from this element, so it bubbles to
        /// its ancestors.
        /// </summary>
        private void OnRaiseEvent(RoutedEvent handler, MouseButtonEventArgs e)
        {
            e.RoutedEvent = handler;
            RaiseEvent(e);
        }

        public BalloonTipIcon BalloonTipIcon
        {
            get { return (BalloonTipIcon)GetValue(BalloonTipIconProperty); }
            set { SetValue(BalloonTipIconProperty, value); }
        }

        public string BalloonTipText
        {
            get { return (string)GetValue(BalloonTipTextProperty); }
            set { SetValue(BalloonTipTextProperty, value); }
        }

        public string BalloonTipTitle
        {
            get { return (string)GetValue(BalloonTipTitleProperty); }
            set { SetValue(BalloonTipTitleProperty, value); }
        }

        /// <summary>
        /// Setting this only stores the path; the tray image is chosen by the constructor and
        /// UpdateNotifyIcon.
        /// </summary>
        public string Icon
        {
            get { return _strImagePath; }
            set { _strImagePath = value; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// After initialization, copies Text and Visibility onto the tray icon. Both Hidden and
        /// Collapsed hide it.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (initialized)
            {
                switch (e.Property.Name)
                {
                    case "Icon":
                        notifyIcon.Icon = FromImageSource(Icon);
                        break;
                    case "Text":
                        notifyIcon.Text = Text;
                        break;
                    case "Visibility":
                        notifyIcon.Visible = FromVisibility(Visibility);
                        break;
                }
            }
        }



        /// <summary>
        /// Copies the three balloon dependency properties onto the tray icon first. Forms
        /// ShowBalloonTip throws ArgumentException if the text is null or empty, and
        /// ArgumentOutOfRangeException for a negative timeout.
        /// </summary>
        public void ShowBalloonTip(int timeout)
        {
            notifyIcon.BalloonTipTitle = BalloonTipTitle;
            notifyIcon.BalloonTipText = BalloonTipText;
            // The value is cast by number; one that is not a ToolTipIcon member makes Forms throw
            // InvalidEnumArgumentException.
            notifyIcon.BalloonTipIcon = (Forms::ToolTipIcon)BalloonTipIcon;
            notifyIcon.ShowBalloonTip(timeout);
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, BalloonTipIcon tipIcon)
        {
            notifyIcon.ShowBalloonTip(timeout, tipTitle, tipText, (Forms::ToolTipIcon)tipIcon);
        }

        public event MouseButtonEventHandler MouseClick
        {
            add { AddHandler(MouseClickEvent, value); }
            remove { RemoveHandler(MouseClickEvent, value); }
        }

        public event MouseButtonEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// Attaches to this class's own MouseDownEvent, which is separate from UIElement.MouseDown.
        /// </summary>
        public event MouseButtonEventHandler MouseDown1
        {
            add { AddHandler(MouseDownEvent, value); }
            remove { RemoveHandler(MouseDownEvent, value); }
        }

        public event MouseButtonEventHandler MouseUp1
        {
            add { AddHandler(MouseUpEvent, value); }
            remove { RemoveHandler(MouseUpEvent, value); }
        }

        /// <summary>
        /// Only text content is accepted; any child element in XAML throws.
        /// </summary>
        void IAddChild.AddChild(object value)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Text content in XAML arrives here and becomes the Text property.
        /// </summary>
        void IAddChild.AddText(string text)
        {
            if (text == null) throw new ArgumentNullException("text");

            Text = text;
        }
        private static System.Drawing.Icon FromImageSource(string imageSource)
        {
            // The path is a relative pack URI to an application resource. GetResourceStream fails
            // if no such resource exists.
            // The icon reads the whole stream when it is made, so the stream is closed here.
            using (Stream stream = System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream)
                return new System.Drawing.Icon(stream);
        }
        /// <summary>
        /// The stream is left open because a GDI+ Bitmap needs its source stream for its whole
        /// lifetime.
        /// </summary>
        private static System.Drawing.Bitmap FromImageSourceToBitmap(string imageSource)
        {
            return new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream);
        }

        /// <summary>
        /// Only Visible maps to true; Hidden and Collapsed both map to false.
        /// </summary>
        private static bool FromVisibility(Visibility visibility)
        {
            return visibility == Visibility.Visible;
        }

        /// <summary>
        /// Buttons are mapped one-to-one. None, or any combination of buttons, throws
        /// InvalidOperationException from inside the Forms event handler.
        /// </summary>
        private MouseButton ToMouseButton(Forms::MouseButtons button)
        {
            switch (button)
            {
                case Forms::MouseButtons.Left:
                    return MouseButton.Left;
                case Forms::MouseButtons.Right:
                    return MouseButton.Right;
                case Forms::MouseButtons.Middle:
                    return MouseButton.Middle;
                case Forms::MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case Forms::MouseButtons.XButton2:
                    return MouseButton.XButton2;
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Reads only the ServiceStarted flag from the ini file and does not query the service
        /// itself. Any exception during the read yields false.
        /// </summary>
        public bool IsRPCServiceRunning()
        {
            bool bResult = false;
            try
            {
                if (ini.Read("ServiceStarted", "General Settings") == "1")
                {
                    bResult = true;
                }
            }
            catch (Exception)
            {
            }
            return bResult;
        }
        /// <summary>
        /// After this call IsRPCServiceRunning returns false. The menu label is left as it is until
        /// UpdateNotifyIcon runs.
        /// </summary>
        public void DisableCalvaBexCService()
        {
            ini.Write("ServiceStarted", "0", "General Settings");
            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped");
        }
        /// <summary>
        /// Base64-decodes the input and reads the bytes as UTF-8; for example, "YWJj" becomes
        /// "abc". Invalid Base64 throws FormatException to the caller.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            var encDataByte = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(encDataByte);
        }
        /// <summary>
        /// Works like AddComputer_Click, but with op=upgrade. Exceptions are not logged, and the
        /// login page is opened instead.
        /// </summary>
        private void UpgradeAccount()
        {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    IniFile Ini = new IniFile("RPCSettings.ini");
                    string token = Ini.Read("ViewerAT", "AT");
                    string UserName = ini.Read("Username", "DesktopIconClick");
                    string topic = Ini.Read(UserName.Trim(), "AT");
                    string param = "";
                    param += HttpUtility.UrlEncode("token")
                          + "=" + HttpUtility.UrlEncode(token)
                        + "&" + HttpUtility.UrlEncode("topic")
                          + "=" + HttpUtility.UrlEncode(topic)
                          + "&" + HttpUtility.UrlEncode("op")
                          + "=" + HttpUtility.UrlEncode("upgrade");
                    System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/auto?" + param);
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("https://www.remote-desk.example/rpcnew/login");
            }
        }
    }
}
