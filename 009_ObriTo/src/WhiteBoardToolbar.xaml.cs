/*
 * Gives a whiteboard tool palette, one window per host, that passes each tool change to another
 * waiter as a small JSON-style message. Every handler updates the shared fields state, tool,
 * pen_color, pen_width and eraser_width. It then rebuilds the full message from all five fields,
 * writes it through IniFile under "WB", and sets a named global event so a waiter knows a new
 * message is there. The static HostDescription list tracks which hosts already have a toolbar
 * open; the close paths take the host back out of it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.ServiceProcess;
using System.Xml.Linq;
using ObriTo;
using Microsoft.Win32;
using System.Drawing.Imaging;
namespace ObriTo
{
 /// <summary>
    /// Interaction logic for WhiteBoardToolbar.xaml
    /// </summary>
    public partial class WhiteBoardToolbar : Window
    {
        /// <summary>
        /// Name of the kernel event signalled after each message write; the constructor fills it in
        /// from the host description.
        /// </summary>
        private string DrawEvent = string.Empty;
        private string whiteBoardViewerMsg = string.Empty;
        /// <summary>
        /// The five message fields are kept as strings and copied verbatim into every message, so
        /// any value set here persists into later messages until a handler overwrites it.
        /// </summary>
        private string state = "1";
        private string tool = "1";
        private string pen_color = "0";
        private string pen_width = "8";
        private string eraser_width = "20";

        public string ViewerHostDesc = string.Empty;
       /// <summary>
       /// Shared by every toolbar instance, so a host stays registered until one of the removal
       /// paths drops it.
       /// </summary>
       public static List<string> HostDescription = new List<string>();
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// The pen colour is sent as the index into this list, not as the colour itself; reordering
        /// the list changes what every sent index means.
        /// </summary>
        List<SolidColorBrush> solidColorList = new List<SolidColorBrush>() { (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"), (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"), (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"), (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"), (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"), (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"), (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"), (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"), (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"), (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"), (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"), (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"), (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"), (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"), (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF") };
        /// <summary>
        /// Only value is read in this file; it becomes pen_width, for example the fourth entry
        /// sends "8".
        /// </summary>
        List<SizeItem> sizeItemList = new List<SizeItem>() {  new SizeItem(){diameter =3,margin=10,value=2},
   new SizeItem(){diameter =5,margin=9,value=4},
   new SizeItem(){diameter =8,margin=8,value=6},
   new SizeItem(){diameter =10,margin=7,value=8},
   new SizeItem(){diameter =12,margin=6,value=10},
   new SizeItem(){diameter =13,margin=5,value=12}

    };
        /// <summary>
        /// Eraser widths run from 5 to 30 in steps of 5; the selected entry's value becomes
        /// eraser_width.
        /// </summary>
        List<SizeItem> eraserSizeItemList = new List<SizeItem>() {  new SizeItem(){diameter =3,margin=10,value=5},
   new SizeItem(){diameter =5,margin=9,value=10},
   new SizeItem(){diameter =8,margin=8,value=15},
   new SizeItem(){diameter =10,margin=7,value=20},
   new SizeItem(){diameter =12,margin=6,value=25},
   new SizeItem(){diameter =13,margin=5,value=30}

    };
        public string CoreViewerPid = string.Empty;


        #region viewer


        /// <summary>
        /// Checks and registers in one step: the first call for a host adds it and returns false,
        /// and any later call returns true until the host is removed. Because it is static and
        /// unlocked, callers on different threads share the one list.
        /// </summary>
        public static bool ViewerToolbarExist(string HostDesc)
        {

            if (HostDescription.Contains(HostDesc))
            {              
                return true;
            }
            else
            {              
                HostDescription.Add(HostDesc);
                return false;
            }




        }
        public void RemoveHostDescription()
        {
            // Trim strips every leading and trailing parenthesis, so a displayed "(abc)" becomes
            // the registered key "abc".
            ViewerHostDesc = Hostdesc.Text.Trim(new char[] { '(', ')' });
            HostDescription.Remove(ViewerHostDesc);
        }
        /// <summary>
        /// The event name is built from the Hostdesc argument; for example, "abc" gives
        /// Global\abc_RPCDrawEvent. The Global\ prefix places the event in the machine-wide
        /// namespace, so processes in other sessions can open it.
        /// </summary>
        public WhiteBoardToolbar(string Hostdesc, string PID)
        {

            InitializeComponent();
            DrawEvent ="Global\\"+ Hostdesc + "_RPCDrawEvent";


            // Binding the lists here makes SelectedIndex on colorList and SelectedItem on both
            // size lists index into these exact collections.
            SizeList.ItemsSource = sizeItemList;
            colorList.ItemsSource = solidColorList;
            EraserSizeList.ItemsSource = eraserSizeItemList;


        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // for positioning window at bottom right
            Rect workingArea = SystemParameters.WorkArea;
            // Places the window in the bottom-right corner of the work area, so it stays clear of
            // the taskbar.
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            //set global event
            state = "0";
            tool = "1";
            // The first message uses state "0" and the cursor tool, for example
            // {"state":"0","tool":"1","pen_color":"0","pen_width":"8","eraser_width":"20"}.
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            // Opens the named event if it already exists, otherwise creates it. As a manual-reset
            // event it stays signalled after Set until something resets it.
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();

        }
        private void DrawGroup_Click(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            // If the toggle was unchecked, this raises its Checked handler right away, which sends
            // a state "1" message with the old tool before the branch below sends the new one.
            HideToggleButton.IsChecked = true;
            // Reads the label from the button's content tree, Border to StackPanel to its second
            // child TextBlock. A label other than the three matched below sends nothing beyond the
            // toggle side effect.
            string check = (((StackPanel)((Border)((RadioButton)sender).Content).Child).Children[1] as TextBlock).Text.ToString();

            if (check == "Cursor")
            {
                CursorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                state = "1";
                tool = "1";
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
                var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                _ewh.Set();
            }
            else if (check == "Pen")
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenDropDownButtonBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                state = "1";
                tool = "2";
                // Sends the selected colour's index, which is -1 when nothing in colorList is
                // selected.
                pen_color = colorList.SelectedIndex.ToString();
                // Requires an item to be selected in SizeList, because value is read straight from
                // the cast result.
                SizeItem selectedPenValue=(SizeItem)SizeList.SelectedItem;
                pen_width = selectedPenValue.value.ToString();
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
                var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                _ewh.Set();

            }
            else if (check == "Eraser")
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");

                state = "1";
                tool = "3";

                // Only eraser_width is refreshed here; pen_color and pen_width keep their last
                // values and travel along unchanged.
                SizeItem selectedEraserValue = (SizeItem)EraserSizeList.SelectedItem;
                eraser_width = selectedEraserValue.value.ToString();
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
                var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                _ewh.Set();

            }


        }
        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            double workingwidth = workingArea.Left;
            double workingHeight = workingArea.Top;

            //...Opening Save Dialog
            SaveFileDialog SFD = new SaveFileDialog();
            SFD.FileName = "RPCWhiteboard";
            SFD.Filter =
                "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
            ImageFormat format = ImageFormat.Png;
            // The bitmap takes the primary screen's size, while the copy starts at the work area's
            // top-left corner.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap((int)SystemParameters.PrimaryScreenWidth, (int)SystemParameters.PrimaryScreenHeight))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // Hides the toolbar so it does not appear in the capture.
                    this.Opacity = 0;
                    // Lets the transparent toolbar be rendered before the screen is copied.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate { }));

                    // The screen is copied before the save dialog opens, so the dialog never
                    // appears in the image; cancelling it discards the capture.
                    g.CopyFromScreen((int)workingwidth, (int)workingHeight, 0, 0, bitmap.Size);
                    if (SFD.ShowDialog() == true)
                    {
                        // FilterIndex is 1-based, so choosing "JPeg Image", the second filter,
                        // gives index 2 and picks ImageFormat.Jpeg.
                        format = new ImageFormat[] { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Bmp, ImageFormat.Gif }[SFD.FilterIndex - 1];
                        bitmap.Save(SFD.FileName, format);

                    }
                    this.Opacity = 1;
                }

                // After a capture, whether saved or not, the cursor tool is selected again and
                // sent as tool "1".
                Cursor.IsChecked = true;
                state = "1";
                tool = "1";
                whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
                ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
                var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
                _ewh.Set();
            }
        }

        /// <summary>
        /// Tool "4" is sent with state "1"; no field here restores the tool afterwards, so later
        /// messages keep tool "4" until another handler sets a tool.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            state = "1";
            tool = "4";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }
        /// <summary>
        /// Only state changes here; the current tool and widths are sent again unchanged.
        /// </summary>
        private void HideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            state = "1";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }
        private void HideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // With state "0", Capture and Clear are disabled, so they can only send messages while
            // the toggle is checked.
            Capture.IsEnabled = false;
            Clear.IsEnabled = false;
            state = "0";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }

        private void PenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Selects the pen radio button and shows its options popup, where colour or size
            // choices send their own messages.
            Pen.IsChecked = true;
            PenPopUp.IsOpen = true;
        }

        private void EraserDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Eraser.IsChecked = true;
            EraserPopUp.IsOpen = true;
        }

        /// <summary>
        /// A colour pick always switches to the pen tool ("2"), even while the eraser was active,
        /// and closes the popup. Like the pen branch above, it requires an item to be selected in
        /// SizeList.
        /// </summary>
        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "2";
            pen_color = colorList.SelectedIndex.ToString();
            SizeItem selectedPenValue = (SizeItem)SizeList.SelectedItem;
            pen_width = selectedPenValue.value.ToString();
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            PenPopUp.IsOpen = false;
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }

        /// <summary>
        /// Sends the same message as a colour pick, re-reading both the colour index and the width.
        /// </summary>
        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "2";
            pen_color = colorList.SelectedIndex.ToString();
            SizeItem selectedPenValue = (SizeItem)SizeList.SelectedItem;
            pen_width = selectedPenValue.value.ToString();
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            PenPopUp.IsOpen = false;
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }

        /// <summary>
        /// Switches to the eraser tool ("3") with the new width, leaving the pen fields as they
        /// were.
        /// </summary>
        private void EraserSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            state = "1";
            tool = "3";
            SizeItem selectedEraserValue = (SizeItem)EraserSizeList.SelectedItem;
            eraser_width = selectedEraserValue.value.ToString();
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            EraserPopUp.IsOpen = false;
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
        }

        /// <summary>
        /// Returns the text after the first colon, trimmed; for example, "Size: 8" gives "8". A
        /// string with no colon makes data[1] throw IndexOutOfRangeException.
        /// </summary>
        private string GetSelectedItem(string s)
        {
            string[] data = s.Split(new char[] { ':' });
            return data[1].Trim();
        }


        private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


            // Tool "5" goes out before the window closes, so the waiter receives it while this
            // toolbar still exists.
            state = "1";
            tool = "5";
            whiteBoardViewerMsg = "{\"state\":\"" + state + "\",\"tool\":\"" + tool + "\",\"pen_color\":\"" + pen_color + "\",\"pen_width\":\"" + pen_width + "\",\"eraser_width\":\"" + eraser_width + "\"}";
            ini.Write("WB", whiteBoardViewerMsg, "Whiteboard Broadcast");
            var _ewh = new EventWaitHandle(false, EventResetMode.ManualReset, DrawEvent);
            _ewh.Set();
            ViewerHostDesc = Hostdesc.Text.Trim(new char[] { '(', ')' });
            HostDescription.Remove(ViewerHostDesc);
            // Also drops the host from CalvaBexSuit.ViewerWhiteboardToolbarThreadDict. The Closed
            // handler removes it from HostDescription a second time, which does nothing because
            // List.Remove on a missing item just returns false.
            CalvaBexSuit.ViewerWhiteboardToolbarThreadDict.Remove(ViewerHostDesc);
            WBToolbar.Close();
        }

        private void WBToolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            base.OnMouseLeftButtonDown(e);
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // drag starts only while it is pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Runs on every close, including ones not started from the close image, so the host is
        /// always removed from HostDescription here.
        /// </summary>
        private void WBToolbar_Closed(object sender, EventArgs e)
        {
            ViewerHostDesc = Hostdesc.Text.Trim(new char[] { '(', ')' });
            HostDescription.Remove(ViewerHostDesc);
        }
        #endregion

        private void PenPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application: an arrow over the popup makes
            // choosing an item clear, and leaving the popup restores the cross cursor.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PenPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Cross;
        }

        /// <summary>
        /// Same cursor switch as the pen popup, applied to the eraser size popup.
        /// </summary>
        private void EraserPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void EraserPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Cross;
        }
   



    }

}
