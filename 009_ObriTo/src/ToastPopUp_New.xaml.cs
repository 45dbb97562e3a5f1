/*
 * Shows an always-on-top notification window docked at the bottom-right of the work area. It tells
 * the user that the computer is being accessed remotely and can fold into a narrow strip that
 * shows a logo. The window also hosts a whiteboard toolbar that drives the InkCanvas of a separate
 * WhiteboardCanvas object (cursor, pen, eraser, colour, size, clear and screenshot). Remote
 * viewers drive the same canvas: after Loaded, a worker thread waits on a named global event,
 * reads a JSON command file and applies it on the UI thread. The flags ShowCanvas,
 * ShowHostWhiteBoardToolbar and the per-tool booleans are shared by the toolbar handlers, the
 * remote command loop and AdjustWindow. Closed detaches the handlers, closes the helper windows
 * and aborts the worker thread.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Diagnostics.Eventing;
using System.Threading;
using Size = System.Windows.Size;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using Label = System.Windows.Controls.Label;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Windows.Shapes.Rectangle;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Web.Script.Serialization;

namespace ObriTo
{
    public partial class ToastPopUp_New : Window
    {
        private readonly string name = typeof(ToastPopUp_New).Name;
        volatile object lockObject = new object();
        /// <summary>
        /// Created with the toast but only shown when the toolbar or a remote message first needs
        /// it. Every drawing tool and every remote command works on its InkCanvas, and Closed
        /// closes it.
        /// </summary>
        WhiteboardCanvas Whiteboard = new WhiteboardCanvas();
        /// <summary>
        /// Left edge of the docked, expanded toast (work area right minus Width). CollapsedLeft is
        /// reset from it whenever the window expands.
        /// </summary>
        private double workleftArea;
        /// <summary>
        /// Horizontal threshold AdjustWindow uses to decide between expanding and collapsing. After
        /// a collapse it equals the collapsed Left. After an expand it is workleftArea + 300, so a
        /// window sitting anywhere up to 300 right of its docked spot still counts as folded.
        /// </summary>
        private double CollapsedLeft;
        /// <summary>
        /// Docked left edge used as the "expanded" reference in AdjustWindow's first comparison.
        /// </summary>
        private double Screenleft;
        private double ScreenTop;
        private string title;
        string WhiteBoardToolEvent = string.Empty;
        /// <summary>
        /// True while the host toolbar is open. AdjustWindow reads it to choose between the normal
        /// and the pressed toolbar icon when it re-expands the toast.
        /// </summary>
        bool ShowHostWhiteBoardToolbar = false;
        /// <summary>
        /// Set once the whiteboard has been shown since the toolbar was last closed with
        /// HostToolbarClose. When it is true, the toolbar button restores the previous tool instead
        /// of starting fresh. Remote messages also set it, so a later toolbar click takes the
        /// restore path.
        /// </summary>
        bool ShowCanvas = false;
        /// <summary>
        /// Last tool the user picked in DrawGroup_Click. At most one of these three is true, and
        /// WhiteBoardButton_Click uses them to re-check that tool when the toolbar is reopened.
        /// </summary>
        bool cursorChecked = false;
        bool penChecked = false;
        bool eraserChecked = false;
        string cursor = string.Empty;
        /// <summary>
        /// Label text of the last tool button clicked ("Cursor", "Pen" or "Eraser"), or empty
        /// before any pick. HideToggleButton_Checked uses it to restore the editing mode.
        /// </summary>
        string toolSelected = string.Empty;
        /// <summary>
        /// Capture popup shown by CaptureFromMobile. It is kept here so that Closed can close it,
        /// and it stays null when that popup was never shown.
        /// </summary>
        WhiteboardCapturePopUp wcp;

        /// <summary>
        /// Pen palette bound to colorList. Remote pen_color values are indexes into this list, so
        /// the order of the 15 entries is part of the remote message format.
        /// </summary>
        List<SolidColorBrush> solidColorList = new List<SolidColorBrush>()
        {
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
        };

        /// <summary>
        /// Pen widths bound to SizeList. This file reads only value, which becomes the stroke width
        /// and height (2 to 12).
        /// </summary>
        List<SizeItem> sizeItemList = new List<SizeItem>()
        {
            new SizeItem(){diameter=3,margin=10,value=2},
            new SizeItem(){diameter=5,margin=9,value=4},
            new SizeItem(){diameter=8,margin=8,value=6},
            new SizeItem(){diameter=10,margin=7,value=8},
            new SizeItem(){diameter=12,margin=6,value=10},
            new SizeItem(){diameter=13,margin=5,value=12},
        };

        /// <summary>
        /// Eraser sizes bound to EraserSizeList. value (5 to 30) becomes both axes of the
        /// EllipseStylusShape used for point erasing.
        /// </summary>
        List<SizeItem> eraserSizeItemList = new List<SizeItem>()
        {
            new SizeItem(){diameter=3,margin=10,value=5},
            new SizeItem(){diameter=5,margin=9,value=10},
            new SizeItem(){diameter=8,margin=8,value=15},
            new SizeItem(){diameter=10,margin=7,value=20},
            new SizeItem(){diameter=12,margin=6,value=25},
            new SizeItem(){diameter=13,margin=5,value=30},
        };

        /// <summary>
        /// Settings file holding the connected machine name and the WhiteBoardCapturePopUp flag
        /// used by CaptureFromMobile.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Used only through Jsonpath(), which gives the path of the command file that the
        /// whiteboard event thread reads.
        /// </summary>
        IniFile json = new IniFile("RPCWhiteboard.txt");

        /// <summary>
        /// Raised only by ImageMouseUp. Closing through the close icon or an animation does not
        /// raise it.
        /// </summary>
        public event EventHandler<EventArgs> ClosedByUser;

        public object HyperlinkObjectForRaisedEvent { get; set; }

        /// <summary>
        /// Only positions the window. It chains to no other constructor, so it neither loads the
        /// XAML nor subscribes to display or main-window events.
        /// </summary>
        public ToastPopUp_New()
        {

            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            // workleftArea is set by the chained constructors before this body runs. If it is
            // 1590, CollapsedLeft becomes 1890.
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
        }

        /// <summary>
        /// Chains through the custom-message constructor with bCustomMessage false, so text goes
        /// through the remote-access wording and truncation before the hyperlink object is stored.
        /// </summary>
        public ToastPopUp_New(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType, false)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;

            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Chains to the private title-only constructor, which loads the XAML, so the inlines are
        /// added to an already built TextBoxShortDescription.
        /// </summary>
        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;

            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Chains through the notification-type constructor, so an undefined NotificationType
        /// throws before the inlines are added.
        /// </summary>
        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;

            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;

            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// The Bitmap argument is not read here, and only text and the hyperlink data reach the
        /// window.
        /// </summary>
        public ToastPopUp_New(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Notification popup to display a custom message
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="text">Short description</param>
        /// <param name="notificationType">Type of notification</param>
        /// <param name="bCustomMessage">Custom message indication</param>
        public ToastPopUp_New(string title, string text, NotificationType notificationType, bool bCustomMessage = false)
            :
            this(title, notificationType)
        {
            // CaptureFromMobile reads the WhiteBoardCapturePopUp setting and shows the capture
            // popup unless it finds "1". The write on the next line stores "0" together with text.
            wcp = null;
            ini.Write("WhiteBoardCapturePopUp", "0", text);
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;

            var a = SystemParameters.WorkArea;
            // Docks at the bottom-right of the work area. For a work area whose right edge is 1920
            // and a Width of 330, Left and workleftArea become 1590 and CollapsedLeft 1890.
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;

            // A custom message shows text as given, hides the close-connection button and sidebar,
            // and narrows the grid to 300.
            if (bCustomMessage)
            {
                TextBoxShortDescription.Text = text;
                CloseConnectionBtn.Visibility = Visibility.Hidden;
                TextBoxShortDescription.VerticalAlignment = VerticalAlignment.Center;
                Sidebar.Visibility = Visibility.Hidden;
                this.MainGrid.Width = 300;
                this.TextBoxShortDescription.Margin = new Thickness(15, 10, 0, 38);
            }
            else
            {
                // Names longer than 13 characters keep the first 11 plus "..", so
                // "ABCDEFGHIJKLMNOP" becomes "ABCDEFGHIJK.." (13 characters). text must not be
                // null here.
                if (text.Length > 13)
                {
                    text = text.Substring(0, 11) + "..";
                }
                // The "@RPCWeb" marker (7 characters, so never truncated) selects a fixed message
                // instead of quoting the viewer name.
                if (text.Trim() == "@RPCWeb")
                {
                    TextBoxShortDescription.Text = "Your computer is being remotely accessed via CalvaBex Viewer Lite";
                }
                else
                {
                    TextBoxShortDescription.Text = "Your computer is remotely accessed by \"" + text + "\"";
                }
                CloseConnectionBtn.Visibility = Visibility.Visible;
                Sidebar.Visibility = Visibility.Visible;
                this.TextBoxShortDescription.Margin = new Thickness(15, 10, 0, 45);
            }
        }

        /// <summary>
        /// The image argument is not used, and only the title and text reach the window.
        /// </summary>
        public ToastPopUp_New(string title, string text, ImageSource imageSource)
            : this(title)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.TextBoxShortDescription.Text = text;
        }

        public ToastPopUp_New(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            this.TextBoxShortDescription.Text = text;
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Notification popup
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="notificationType">Type of notification</param>
        private ToastPopUp_New(string title, NotificationType notificationType)
            : this(title)
        {
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            // The three defined notification types change nothing here. Any other enum value
            // throws, so casting an out-of-range integer to NotificationType fails at
            // construction.
            switch (notificationType)
            {
                case NotificationType.Information:
                    break;
                case NotificationType.Warning:

                    break;
                case NotificationType.Error:

                    break;
                default:
                    throw new ArgumentOutOfRangeException("notificationType");
            }
        }

        /// <summary>
        /// Notification popup
        /// </summary>
        /// <param name="title">Title</param>
        private ToastPopUp_New(string title)
        {
            // Every constructor except the parameterless one reaches this one, so the named XAML
            // elements exist before any other constructor body touches them.
            this.InitializeComponent();
            // Binds the colour and size lists before any handler reads their selected items.
            ListPopulater();
            // SystemEvents is static, so this subscription keeps a reference to the window for as
            // long as it stays attached; Closed detaches it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            // Application.Current.MainWindow must already exist when a toast is built. The handler
            // is removed again in ToastPopUpNew_Window_Closed.
            Application.Current.MainWindow.Closing += MainWindowClosing;
            this.title = title;
        }

        /// <summary>
        /// Re-docks the toast after a resolution or monitor change and then lets AdjustWindow
        /// redraw the expanded layout.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            this.Top = a.Bottom - this.Height;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
            // Nudging Left 2 past Screenleft makes AdjustWindow take its Left > Screenleft path.
            // Left - 1 is Screenleft + 1, which is at most CollapsedLeft (Screenleft + 300), so
            // the window expands and snaps back to a.Right - Width.
            this.Left += 2;
            AdjustWindow();
        }

        /// <summary>
        /// Shows the popup
        /// </summary>
        public new void Show()
        {
            // Remembers which element had keyboard focus before the toast appears and gives it
            // focus back after base.Show().
            var focusedElement = Keyboard.FocusedElement;
            this.Topmost = true;
            base.Show();
            // Clearing Owner keeps the toast independent of whatever window was active.
            this.Owner = null;
            // The handler is attached on every call to Show, so showing the same instance twice
            // attaches it twice.
            this.Closed += NotificationWindowClosed;
            if (focusedElement != null)
            {
                focusedElement.Focusable = true;
                Keyboard.Focus(focusedElement);
            }
            // Left is re-docked after the window is shown, but Top is left as the constructor set
            // it.
            GreatetThanSymbol.Visibility = Visibility.Visible;
            LessThanSymbol.Visibility = Visibility.Hidden;
            LogoSymbol.Visibility = Visibility.Hidden;
            var a = SystemParameters.WorkArea;
            this.Left = this.workleftArea = a.Right - this.Width;
            CollapsedLeft = workleftArea + 300;
            Screenleft = a.Right - this.Width;
            ScreenTop = a.Bottom - this.Height;
        }


        /// <summary>
        /// This method isn't used at all by this plug-in
        /// </summary>
        public new void ShowDialog()
        {
            // Because this hides Window.ShowDialog with new, calls through a ToastPopUp_New
            // reference do nothing, while calls through a Window reference still reach the base
            // method.
            return;
        }

        /// <summary>
        /// Raises the ClosedByUser event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnClosedByUser(EventArgs e)
        {
            // Copies the delegate first so that a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = ClosedByUser;
            if (handler != null)
                handler(this, e);
        }

        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {

        }

        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            // A toast under the mouse stays open when its animation ends.
            if (!this.IsMouseOver) 
                this.Close();
        }

        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Subscribers are notified before the window closes, while it is still usable.
            OnClosedByUser(new EventArgs());
            this.Close();
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
        }

        private void NotificationWindowClosed(object sender, EventArgs e)
        {
        }



        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without raising ClosedByUser, unlike ImageMouseUp.
            this.Close();
        }

        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so each enter handler that
            // sets it is paired with a leave handler that resets it.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void CloseConnectionBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void CloseConnectionBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void CloseConnectionBtn_Click(object sender, RoutedEventArgs e)
        {
            // CloseConnectionEvent is invoked without a null check, so the owner must assign it
            // before the button can be clicked.
            CloseConnectionEvent(sender, e);
        }
        public EventHandler CloseConnectionEvent;

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image toggles between the expanded toast and the folded strip.
            AdjustWindow();
        }

        /// <summary>
        /// Folds or unfolds the toast by moving it horizontally and switching visibility. Folded
        /// means Left = a.Right - Width + 270 with only the logo shown. Expanded means Left =
        /// a.Right - Width with the title bar, content, chat button and toolbar icon shown.
        /// CollapsedLeft records where the folded strip sits and decides which way the next click
        /// goes. Exceptions are logged and the layout is left as it was at the failure point.
        /// </summary>
        private void AdjustWindow()
        {
            

            try
            {
                // Converts the mouse position to screen coordinates so that the folded or expanded
                // window can be placed vertically near the click.
                Point position = Mouse.GetPosition(this);
                Point rele = PointToScreen(position);
                // At or left of the docked position, the window is expanded or was dragged left,
                // so it folds.
                if (Left <= Screenleft)
                {
                    var a = SystemParameters.WorkArea;
                    this.GreatetThanSymbol.Visibility = Visibility.Hidden;
                    this.LessThanSymbol.Visibility = Visibility.Hidden;
                    this.LogoSymbol.Visibility = Visibility.Visible;
                    HostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                    PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                    ChatButton.Visibility = Visibility.Collapsed;
                    ToastPopUpBorder.BorderThickness = new Thickness(0);
                    WhiteBoardGridBorder.BorderThickness = new Thickness(0);
                    MainGridBorder.Visibility = Visibility.Collapsed;
                    this.WhiteBoardGrid.Visibility = Visibility.Collapsed;
                    this.ToastTitlebarBorder.Visibility = Visibility.Collapsed;
                    // UpdateLayout runs after the content is collapsed and before Left is computed
                    // from this.Width.
                    this.UpdateLayout();
                    this.Left = a.Right - this.Width;
                   
                    if (rele.Y != 0)
                    {
                        // Puts the bottom edge 92 below the mouse. With the mouse at Y 900 and a
                        // Height of 200, Top becomes 792. CheckBounds then keeps the bottom inside
                        // the work area.
                        this.Top = rele.Y - this.Height + 92;
                    }
                    // The folded strip sits 270 past the docked spot. Storing that Left in
                    // CollapsedLeft lets the next click recognise the folded state.
                    this.CollapsedLeft = this.Left = this.Left + 270;
                }
                else if (Left > Screenleft)
                {
                    // Within one unit of the folded position (or anywhere left of it), the click
                    // expands. With Screenleft 1590, a folded Left of 1860 gives 1859 <= 1860, so
                    // the window expands.
                    if (Left - 1 <= CollapsedLeft)
                    {
                        var a = SystemParameters.WorkArea;
                        this.Left = a.Right - this.Width;
                        if (rele.Y != 0)
                        {
                            this.Top = rele.Y - this.Height + 92;
                        }
                        
                        
                        this.ToastPopUpBorder.BorderThickness = new Thickness(1, 0, 1, 1);
                        this.WhiteBoardGridBorder.BorderThickness = new Thickness(1,0,0,1);
                        this.GreatetThanSymbol.Visibility = Visibility.Visible;
                        this.UpdateLayout();
                        this.LessThanSymbol.Visibility = Visibility.Hidden;
                        this.LogoSymbol.Visibility = Visibility.Hidden;
                        MainGridBorder.Visibility = Visibility.Visible;
                        this.WhiteBoardGrid.Visibility = Visibility.Visible;
                        this.ToastTitlebarBorder.Visibility = Visibility.Visible;
                        this.ChatButton.Visibility = Visibility.Visible;
                        // The pressed icon shows while the host toolbar is open, otherwise the
                        // normal icon.
                        if (!ShowHostWhiteBoardToolbar)
                        {
                            HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
                        }
                        // Restores the wide threshold so that a slightly dragged expanded window
                        // still expands on the next click.
                        this.CollapsedLeft = workleftArea + 300;
                    }
                    else
                    {
                        // Dragged further right than the folded position: it folds again and snaps
                        // back to the folded spot.
                        var a = SystemParameters.WorkArea;
                        this.GreatetThanSymbol.Visibility = Visibility.Hidden;
                        this.LessThanSymbol.Visibility = Visibility.Hidden;
                        this.LogoSymbol.Visibility = Visibility.Visible;
                        HostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                        PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                        ToastPopUpBorder.BorderThickness = new Thickness(0);
                        WhiteBoardGridBorder.BorderThickness = new Thickness(0);
                        MainGridBorder.Visibility = Visibility.Collapsed;
                        this.WhiteBoardGrid.Visibility = Visibility.Collapsed;
                        this.ToastTitlebarBorder.Visibility = Visibility.Collapsed;
                        this.ChatButton.Visibility = Visibility.Collapsed;
                        this.UpdateLayout(); 
                        this.Left = a.Right - this.Width;
                        if (rele.Y != 0)
                        {
                            this.Top = rele.Y - this.Height + 92;
                        }
                        this.CollapsedLeft = this.Left = this.Left + 270;
                    }
                }
                else if (this.CollapsedLeft < this.Left)
                {
                    // Shifts 270 to the right, makes that the folded position and switches to the
                    // logo-only layout.
                    this.GreatetThanSymbol.Visibility = Visibility.Visible;
                    this.UpdateLayout();
                    this.LessThanSymbol.Visibility = Visibility.Hidden;
                    this.LogoSymbol.Visibility = Visibility.Hidden;

                    this.CollapsedLeft = this.Left = this.Left + 270;

                    this.GreatetThanSymbol.Visibility = Visibility.Hidden;
                    this.LessThanSymbol.Visibility = Visibility.Hidden;
                    this.LogoSymbol.Visibility = Visibility.Visible;
                    HostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                    PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                    ToastPopUpBorder.BorderThickness = new Thickness(0);
                    WhiteBoardGridBorder.BorderThickness = new Thickness(0);
                    MainGridBorder.Visibility = Visibility.Collapsed;
                    this.WhiteBoardGrid.Visibility = Visibility.Collapsed;
                    this.ToastTitlebarBorder.Visibility = Visibility.Collapsed;
                    this.ChatButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Shifts 270 to the left and shows the expanded layout with the "<" symbol
                    // instead of ">".
                    this.Left = this.Left - 270;
                    this.UpdateLayout();
                    this.CollapsedLeft = workleftArea + 300;
                    this.ToastPopUpBorder.BorderThickness = new Thickness(1, 0, 1, 1);
                    this.WhiteBoardGridBorder.BorderThickness = new Thickness(1, 0, 0, 1);
                    this.GreatetThanSymbol.Visibility = Visibility.Hidden;
                    this.LessThanSymbol.Visibility = Visibility.Visible;
                    this.LogoSymbol.Visibility = Visibility.Hidden;
                    MainGridBorder.Visibility = Visibility.Visible;
                    this.WhiteBoardGrid.Visibility = Visibility.Visible;
                    this.ToastTitlebarBorder.Visibility = Visibility.Visible;
                    if (!ShowHostWhiteBoardToolbar)
                    {
                        HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
                    }
                    this.CollapsedLeft = workleftArea + 300;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while Adjusting Window in AdjustWindow [" + ex.ToString() + "]");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and that exception is
                // swallowed here.
                this.DragMove();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Created and started in Window_Loaded, aborted in ToastPopUpNew_Window_Closed.
        /// </summary>
        Thread WhiteBoardToolThread;

        #region Window
        private void WhiteBoardButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening the toolbar. HideToggleButton is reset first, so the canvas starts hidden
            // until a tool is chosen.
            if (!ShowHostWhiteBoardToolbar)
            {
                HideToggleButton.IsChecked = false;

                this.WhiteBoardGridBorder.BorderThickness = new Thickness(1);
                ShowHostWhiteBoardToolbar = true;
                HostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Visible;

                // First opening since the last HostToolbarClose: shows the whiteboard with its
                // canvas collapsed and no tool selected.
                if (!ShowCanvas)
                {
                    ShowCanvas = true;
                    Whiteboard.InkCanvas.Background = Brushes.Transparent;
                    Whiteboard.Show();
                    Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                    Cursor.IsChecked = false;
                    Pen.IsChecked = false;
                    Eraser.IsChecked = false;
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("** 3");
                    // Reopening: the cross cursor is set right away because a tool is about to be
                    // re-selected.
                    Mouse.OverrideCursor = CrossCursor();
                    // Setting IsChecked raises Checked, not Click, so DrawGroup_Click does not
                    // rerun, and the canvas keeps the editing mode and attributes it already had.
                    if (cursorChecked)
                        Cursor.IsChecked = true;
                    else if (penChecked)
                        Pen.IsChecked = true;
                    else if (eraserChecked)
                        Eraser.IsChecked = true;

                    Whiteboard.InkCanvas.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Closing the toolbar only hides the canvas, so strokes and the ShowCanvas state
                // survive for the next opening.
                Cursor.IsChecked = false;
                Pen.IsChecked = false;
                Eraser.IsChecked = false;
                WhiteBoardGridBorder.BorderThickness = new Thickness(0);
                HideToggleButton.IsChecked = false;
                Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                ShowHostWhiteBoardToolbar = false;
                PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
                HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the canvas and restores the editing mode of the last picked tool. With no tool
        /// picked, it leaves the canvas non-editing and transparent.
        /// </summary>
        private void HideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            Whiteboard.InkCanvas.Visibility = Visibility.Visible;
            if (toolSelected == string.Empty)
            {
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                Cursor.IsChecked = false;
                Pen.IsChecked = false;
                Eraser.IsChecked = false;
            }
            else if (toolSelected == "Cursor")
            {
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                Cursor.IsChecked = true;
            }
            else if (toolSelected == "Pen")
            {
                // Drawing tools use a faint white background (alpha 17 of 255), while cursor mode
                // and the no-tool state use Brushes.Transparent. The remote commands and
                // DrawGroup_Click follow the same rule.
                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                Pen.IsChecked = true;
            }
            else if (toolSelected == "Eraser")
            {
                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                Eraser.IsChecked = true;
            }
        }

        /// <summary>
        /// Hides the canvas and disables Capture and Clear. toolSelected is kept, so checking the
        /// toggle again restores the tool.
        /// </summary>
        private void HideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Cursor.IsChecked = false;
            Pen.IsChecked = false;
            Eraser.IsChecked = false;
            Capture.IsEnabled = false;
            Clear.IsEnabled = false;
            Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
        }

        private void DrawGroup_Click(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            Whiteboard.InkCanvas.Visibility = Visibility.Visible;
            // The tool name is the text of the second child in the RadioButton's Border >
            // StackPanel content, and it must read exactly "Cursor", "Pen" or "Eraser" for a
            // branch below to run.
            string tag = ((TextBlock)((StackPanel)((Border)(sender as RadioButton).Content).Child).Children[1]).Text.ToString();
            cursor = tag;
            // toolSelected is set before HideToggleButton is checked because
            // HideToggleButton_Checked reads it.
            toolSelected = tag;
            HideToggleButton.IsChecked = true;

            if (tag == "Cursor")
            {
                cursorChecked = true;
                penChecked = false;
                eraserChecked = false;
                CursorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
            else if (tag == "Pen")
            {
                cursorChecked = false;
                penChecked = true;
                eraserChecked = false;
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                PenDropDownButtonBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                // SolidColorBrush.ToString gives a "#AARRGGBB" string that ColorConverter parses
                // back. colorList and SizeList must already have a selection.
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.SelectedItem.ToString());
                SizeItem si = (SizeItem)SizeList.SelectedItem;
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = si.value;
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = si.value;
            }
            else if (tag == "Eraser")
            {
                cursorChecked = false;
                penChecked = false;
                eraserChecked = true;
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");

                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");

                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                // The eraser becomes an ellipse with equal axes. A value of 15 gives a 15 by 15
                // erasing tip.
                int x = ((SizeItem)EraserSizeList.SelectedItem).value;
                Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(x, x);
            }
        }

        /// <summary>
        /// Captures a primary-screen-sized area starting at the work-area origin. The toast is made
        /// fully transparent during the copy and while the save dialog is open, so it does not
        /// appear in the image. The bitmap is written in the format of the filter the user chooses.
        /// </summary>
        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            var a = SystemParameters.WorkArea;
            double xResolution = a.Left;
            double yResolution = a.Top;

            double xPixel = SystemParameters.PrimaryScreenWidth;
            double yPixel = SystemParameters.PrimaryScreenHeight;
            
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "RPCWhiteboard";
            sfd.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";

            ImageFormat format = ImageFormat.Png;

            using (Bitmap b = new Bitmap((int)xPixel, (int)yPixel))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                {
                    this.Opacity = 0;
                    // Lets the transparent toast be rendered before the screen is copied.
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(delegate { }));
                    g.CopyFromScreen((int)xResolution, (int)yResolution, 0, 0, b.Size);
                    bool? result = sfd.ShowDialog();
                    if (result == true)
                    {
                        // FilterIndex is 1-based and follows the filter order. Picking "Bitmap
                        // Image" gives FilterIndex 3, which selects ImageFormat.Bmp at index 2.
                        format = new ImageFormat[] { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Bmp, ImageFormat.Gif }[sfd.FilterIndex - 1];
                        b.Save(sfd.FileName, format);
                    }
                    this.Opacity = 1;
                }
            }
            // After a capture, saved or cancelled, the toolbar switches to cursor mode so the
            // desktop is clickable again.
            Cursor.IsChecked = true;
            Mouse.OverrideCursor = Cursors.Arrow;
            Whiteboard.InkCanvas.Background = Brushes.Transparent;
            Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
        }

        /// <summary>
        /// Runs on the UI thread for remote tool "6". It saves a JPEG to Desktop\CalvaBex
        /// Whiteboard\&lt;connected machine&gt;. The machine name comes from RPCSettings.ini and
        /// falls back to "New Folder" when the name is empty. CreateDirectory does nothing for
        /// folders that already exist.
        /// </summary>
        private void CaptureFromMobile()
        {
            RPCSuiteLog.WriteLogFile("Captured from mobile");

            var a = SystemParameters.WorkArea;
            double xResolution = a.Left;
            double yResolution = a.Top;

            double xPixel = SystemParameters.PrimaryScreenWidth;
            double yPixel = SystemParameters.PrimaryScreenHeight;

            // An empty machine name falls back to a folder called "New Folder".
            string fileName = ini.Read("Viewer", "ConnectedMachine");
            ImageFormat format = ImageFormat.Jpeg;
            if (fileName == string.Empty)
                fileName = "New Folder";

            string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            System.IO.Directory.CreateDirectory(desktopPath + @"/CalvaBex Whiteboard");
            System.IO.Directory.CreateDirectory(desktopPath + @"/CalvaBex Whiteboard/" + fileName);

            // The name uses year, day, month without a leading zero, then time to the second, so
            // two captures in the same second get the same path.
            string imageLocation = desktopPath + @"/CalvaBex Whiteboard/" + fileName + @"/IMG " + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".jpg";
            using (Bitmap b = new Bitmap((int)xPixel, (int)yPixel))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                {
                    this.Opacity = 0;
                    // Lets the transparent toast be rendered before the screen is copied.
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(delegate { }));
                    g.CopyFromScreen((int)xResolution, (int)yResolution, 0, 0, b.Size);
                    b.Save(imageLocation, format);

                    this.Opacity = 1;
                }
            }

            // Unless the setting for this machine is "1", the singleton capture popup is shown.
            // Otherwise the named global event is signalled so that another process can handle the
            // saved image.
            if (ini.Read("WhiteBoardCapturePopUp", fileName) != "1")
            {
                wcp = WhiteboardCapturePopUp.GetInstance();
                wcp.Show();
            }
            else
            {
                // Opens or creates the manual-reset event and sets it. Nothing in this method
                // resets it.
                EventWaitHandle e = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSaveWhiteboardImageMobile");
                e.Set();
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Removes both ink strokes and any child elements placed on the canvas.
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
        }

        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the colour from the newly added item, so the handler needs a change that adds
            // a selection. The pen popup closes after each pick.
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(e.AddedItems[0].ToString());
            PenPopUp.IsOpen = false;
        }

        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Width and height are set together, so pen strokes stay round. For example, value 6
            // gives a 6 by 6 tip.
            double x = ((SizeItem)SizeList.SelectedItem).value;
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = x;
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = x;
            PenPopUp.IsOpen = false;
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Top is set from a fixed 130 above the work-area bottom here, rather than from Height
            // as in the constructors.
            this.UpdateLayout();
            var a = SystemParameters.WorkArea;
            this.Left = a.Right - this.Width;
            this.Top = a.Bottom - 130;

            WhiteBoardToolEvent = @"Global\WH_RPCWhiteboardToolEvent";
            // A foreground thread, so it has to be aborted in Closed, or the process keeps
            // running.
            WhiteBoardToolThread = new Thread(WaitForWhiteBoardToolEvent);
            WhiteBoardToolThread.Start();

        }

        void WaitForWhiteBoardToolEvent()
        {
            // The same name opens the event if another process already created it. Manual reset
            // keeps it signalled until this loop resets it.
            EventWaitHandle eventw = new EventWaitHandle(false, EventResetMode.ManualReset, WhiteBoardToolEvent);
            while (true)
            {
                try
                {
                    eventw.WaitOne();
                    RPCSuiteLog.WriteLogFile("WaitOne Received");
                    // Resetting before reading the file means that a signal sent while a message
                    // is being applied is kept for the next WaitOne, not lost.
                    eventw.Reset();

                    // Canvas and controls belong to the UI thread, so the whole message is read
                    // and applied there, and this thread waits until it is done.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        string result = string.Empty;
                        // Line breaks are dropped while reading, which the JSON parser tolerates.
                        // A read error is logged and leaves result partly filled.
                        using (StreamReader r = new StreamReader(json.Jsonpath()))
                        {
                            try
                            {
                                string line;
                                while ((line = r.ReadLine()) != null)
                                {
                                    result += line;
                                }
                            }
                            catch (Exception e)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to read Whiteboard text file: " + e.ToString());
                            }
                        }
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        // Lifts the serializer's length limit so that a large command file is not
                        // rejected.
                        jss.MaxJsonLength = Int32.MaxValue;
                        // The message is a flat object of strings. "state" is always read, "tool"
                        // is read when state is "1", and pen_color, pen_width or eraser_width are
                        // read only by the tools that use them. A missing key throws
                        // KeyNotFoundException.
                        Dictionary<string, string> incomingMessage = jss.Deserialize<Dictionary<string, string>>(result);
                        RPCSuiteLog.WriteLogFile("** Whiteboard Message: " + result);

                        // State "1" shows the whiteboard with its canvas visible and then applies
                        // one tool. Any state other than "1" or "0" is ignored.
                        if (incomingMessage["state"] == "1")
                        {
                            if (!ShowCanvas)
                            {
                                ShowCanvas = true;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                            }

                            Whiteboard.Show();

                            Whiteboard.InkCanvas.Visibility = Visibility.Visible;

                            // Tools "1" to "6" are cursor, pen, eraser, clear, clear-and-cursor,
                            // and capture. Other values leave the canvas visible in its previous
                            // mode.
                            if (incomingMessage["tool"] == "1")
                            {
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                Mouse.OverrideCursor = Cursors.Arrow;
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                            }
                            else if (incomingMessage["tool"] == "2")
                            {
                                int penColorIndex = 0;
                                int penWidth = 0;
                                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                Mouse.OverrideCursor = CrossCursor();
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                                // pen_color is an index into colorList. Negative values fall back
                                // to the first colour, and values at or above the item count
                                // throw. A non-numeric value keeps the current colour and is
                                // logged.
                                if (int.TryParse(incomingMessage["pen_color"], out penColorIndex))
                                {
                                    if (penColorIndex >= 0)
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.Items[penColorIndex].ToString());
                                    else
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                }
                                else
                                    RPCSuiteLog.WriteLogFile("Cannot Parse Pen color");
                                // A valid pen_width sets a square tip. Otherwise the width is
                                // unchanged and the failure is logged.
                                if (int.TryParse(incomingMessage["pen_width"], out penWidth))
                                {
                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = penWidth;
                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = penWidth;
                                }
                                else
                                    RPCSuiteLog.WriteLogFile("Cannot Parse Pen width");
                            }
                            else if (incomingMessage["tool"] == "3")
                            {
                                int eraserWidth = 0;
                                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                Mouse.OverrideCursor = CrossCursor();
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                                // A non-numeric eraser_width silently keeps the previous eraser
                                // shape.
                                if (int.TryParse(incomingMessage["eraser_width"], out eraserWidth))
                                {
                                    Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(eraserWidth, eraserWidth);
                                }
                            }
                            else if (incomingMessage["tool"] == "4")
                            {
                                if (Whiteboard.InkCanvas != null)
                                {
                                    Whiteboard.InkCanvas.Strokes.Clear();
                                    Whiteboard.InkCanvas.Children.Clear();
                                }
                            }
                            else if (incomingMessage["tool"] == "5")
                            {
                                // Unlike tool "4", this also returns to cursor mode and checks the
                                // local Cursor button so the toolbar matches.
                                if (Whiteboard.InkCanvas != null)
                                {
                                    Whiteboard.InkCanvas.Strokes.Clear();
                                    Whiteboard.InkCanvas.Children.Clear();
                                }
                                Cursor.IsChecked = true;
                                Mouse.OverrideCursor = Cursors.Arrow;
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                            }
                            else if (incomingMessage["tool"] == "6")
                            {
                                // Saves the screenshot to the desktop and then restores the arrow
                                // cursor.
                                CaptureFromMobile();
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                        }
                        else if (incomingMessage["state"] == "0")
                        {
                            // State "0" keeps the whiteboard shown but hides its canvas, so the
                            // existing strokes remain for a later state "1".
                            if (!ShowCanvas)
                            {
                                ShowCanvas = true;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                            }

                            Whiteboard.Show();

                            Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                        }
                    });
                }
                catch (ThreadAbortException teae)
                {
                    // Abort from Closed ends the loop here, and the event handle is closed on the
                    // way out.
                    eventw.Close();
                    break;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile($"WhiteBoard  Viewer Toolbar: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Returns the parsed value, or 1 when the text is not a number in the current culture.
        /// "12.5" gives 12.5, "abc" gives 1, and "0" gives 0.
        /// </summary>
        private double FontSizeToDouble(string s)
        {
            double result = 0;

            if (double.TryParse(s, out result))
                return result;
            else
                return 1;
        }

        private void Capture_MouseEnter(object sender, MouseEventArgs e)
        {
            Capture.Background = Brushes.Bisque;
        }

        private void Capture_MouseLeave(object sender, MouseEventArgs e)
        {
            Capture.Background = Brushes.Transparent;
        }

        private void PenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening a dropdown also selects its tool, so the list choice applies to the active
            // tool.
            Pen.IsChecked = true;
            PenPopUp.IsOpen = true;
        }

        private void EraserDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Eraser.IsChecked = true;
            EraserPopUp.IsOpen = true;
        }

        private void EraserSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int x = ((SizeItem)EraserSizeList.SelectedItem).value;
            Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(x, x);
            EraserPopUp.IsOpen = false;
        }

        void ListPopulater()
        {
            // Item sources are set in code, so the XAML lists show the field lists above.
            SizeList.ItemsSource = sizeItemList;
            EraserSizeList.ItemsSource = eraserSizeItemList;
            colorList.ItemsSource = solidColorList;
        }

        private void ToastPopUpNew_Window_Closed(object sender, EventArgs e)
        {
            // Undoes the subscriptions made in the private constructor so that neither static
            // SystemEvents nor the main window keeps this closed toast alive.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            Application.Current.MainWindow.Closing -= MainWindowClosing;
            if(Whiteboard != null)
            {
                Whiteboard.Close();
            }

            if(wcp!=null)
            {
                wcp.Close();
            }
            // Stops the whiteboard event loop started in Window_Loaded.
            WhiteBoardToolThread.Abort();
            // Writes an empty value to the same Viewer and ConnectedMachine names that
            // CaptureFromMobile reads.
            ini.Write("Viewer", "", "ConnectedMachine");
        }

        private void HostToolbarClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Full reset: clearing ShowCanvas makes the next toolbar click take the first-open
            // path, and the strokes are erased.
            ShowHostWhiteBoardToolbar = false; ShowCanvas = false;
            Cursor.IsChecked = false;
            Pen.IsChecked = false;
            Eraser.IsChecked = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
            WhiteBoardGridBorder.BorderThickness = new Thickness(0);
            Whiteboard.InkCanvas.Background = Brushes.Transparent;
            Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
            PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;
            HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
            HideToggleButton.IsChecked = false;
            Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
        }

        /// <summary>
        /// Loads an embedded icon or cursor resource and patches its header in memory so that WPF's
        /// Cursor constructor reads it as a cursor with the given hotspot.
        /// </summary>
        private Stream GetCursorFromICO(Uri uri, Byte hotspotx, Byte hotspoty)
        {
            System.IO.Stream stream = System.Windows.Application.GetResourceStream(uri).Stream;
            byte[] cursorBytes = new byte[stream.Length];
            stream.Read(cursorBytes, 0, (int)stream.Length);
            // In the ICO/CUR header, the 16-bit field at offset 2 is the image type (1 icon, 2
            // cursor). In the first directory entry, offsets 10 and 12 hold the hotspot x and y
            // for cursors. Only the low bytes are written, so hotspots above 255 cannot be set.
            cursorBytes[2] = 0x02;
            cursorBytes[10] = hotspotx;
            cursorBytes[12] = hotspoty;
            MemoryStream ms = new MemoryStream();
            ms.Write(cursorBytes, 0, (int)stream.Length);
            // Rewinds the copy so that the Cursor constructor reads from the start.
            ms.Position = 0;
            return ms;
        }

        private void ToastPopUpNew_Window_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Builds a new cursor from the resource on each call, with its hotspot at (10, 10).
        /// </summary>
        private Cursor CrossCursor()
        {
            System.Uri cursorUri = new Uri("/Resources/WhiteBoard/rpc_cross.cur", UriKind.Relative);
            return new Cursor(GetCursorFromICO(cursorUri, 10, 10));
        }

        private void ToastPopUpNew_Window_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the toast while a drawing tool is active brings back the cross cursor for
            // the canvas. In cursor mode, the canvas is made non-editing and transparent.
            if (Pen.IsChecked == true || Eraser.IsChecked == true)
                Mouse.OverrideCursor = CrossCursor();
            else if(Cursor.IsChecked == true)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
        }

        private void ToastPopUpNew_Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckBounds();
        }

        private void ToastPopUpNew_Window_LocationChanged(object sender, EventArgs e)
        {
            CheckBounds();
        }

        /// <summary>
        /// Runs after every move or resize. It clamps only the left, top and bottom edges, so the
        /// folded strip can extend past the right edge. Setting Left or Top raises LocationChanged
        /// again, but the second pass changes nothing.
        /// </summary>
        private void CheckBounds()
        {
            var workingArea = System.Windows.SystemParameters.WorkArea;
            var bottom = workingArea.Bottom;

            if (this.Left < 0)
                this.Left = 0;

            if (this.Top < 0)
                this.Top = 0;

            // With a work-area bottom of 1040 and a Height of 200, a Top of 900 becomes 840.
            if (this.Top + this.Height > bottom)
                this.Top = bottom - this.Height;
        }

        private void LogoSymbol_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps the strip image on hover, and MouseLeave restores the normal logo.
            this.LogoSymbol.Source = new BitmapImage(new Uri("Resources/strip1.png", UriKind.Relative));
        }

        private void LogoSymbol_MouseLeave(object sender, MouseEventArgs e)
        {
            this.LogoSymbol.Source = new BitmapImage(new Uri("Resources/strip-new-logo.png", UriKind.Relative));
        }

        private void PenPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PenPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the pen popup returns to the cross cursor used for drawing.
            Mouse.OverrideCursor = CrossCursor();
        }

        private void EraserPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PenDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PenDropDownButton.Background = Brushes.Transparent;
        }

        private void EraserDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EraserDropDownButton.Background = Brushes.Transparent;
        }

        private void EraserPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = CrossCursor();
        }

        public EventHandler StartChatEvent;

        private void ChatButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("Start chat Button Clicked");
            // StartChatEvent is invoked without a null check, so the owner must assign it before
            // the chat button can be clicked.
            StartChatEvent(sender, e);
        }


        private void SetHyperLinkButton(string hyperlinkText)
        {
            if (!string.IsNullOrEmpty(hyperlinkText))
            {
            }
        }
    }
}
