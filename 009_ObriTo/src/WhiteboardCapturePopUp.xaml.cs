/*
 * Single popup window that records a per-viewer flag in RPCSettings.ini and, when its button is
 * pressed or it closes, sets the machine-wide named event "RPCSaveWhiteboardImageMobile". The
 * constructor and the checkbox both write that flag under the connected machine name read from the
 * ini. Closing clears the cached instance and replaces the mouse cursor with a cross loaded from a
 * resource.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Controls;
using System.IO;

namespace ObriTo
{
	/// <summary>
	/// Interaction logic for WhiteboardCapturePopUp.xaml
	/// </summary>
	public partial class WhiteboardCapturePopUp : Window
	{
		private static WhiteboardCapturePopUp instance;
		IniFile ini = new IniFile("RPCSettings.ini");
		string viewerName = string.Empty;
		#region Instance

		private WhiteboardCapturePopUp()
		{
			viewerName = ini.Read("Viewer", "ConnectedMachine");
			ini.Write("WhiteBoardCapturePopUp", "1", viewerName);
			this.InitializeComponent();
		}

		public static WhiteboardCapturePopUp GetInstance()
		{
			// The window is created lazily, and Window_Closed resets this field to null, so a call
			// after closing builds a fresh window instead of returning a closed one.
			if (instance is null)
			{ 
			
				instance = new WhiteboardCapturePopUp(); 
			}
			
			return instance;
		}

		#endregion

		#region Event Handlers

		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			viewerName = ini.Read("Viewer", "ConnectedMachine");
			if (RememberMeCheck.IsChecked == true)
			{
				ini.Write("WhiteBoardCapturePopUp", "1", viewerName);
				RememberMeCheck.Background = Brushes.DeepSkyBlue;
			}
			else
			{
				ini.Write("WhiteBoardCapturePopUp", "0", viewerName);
				RememberMeCheck.Background = Brushes.White;
			}
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + "RPCSaveWhiteboardImageMobile");
			eventWaitHandle.Set();
			eventWaitHandle.Close();
			// Closing also runs Window_Closed, which sets the same event again.
			Close();
		}
		#endregion
		private void Window_Closed(object sender, EventArgs e)
		{
			instance = null;
			EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + "RPCSaveWhiteboardImageMobile");
			eventWaitHandle.Set();
			eventWaitHandle.Close();
			Mouse.OverrideCursor = CrossCursor();
		}

		private Cursor CrossCursor()
		{
			Uri uri = new Uri("/Resources/WhiteBoard/rpc_cross.cur", UriKind.Relative);
			return new Cursor(GetCursorFromICO(uri, 10, 10));
		}
		private Stream GetCursorFromICO(Uri uri, byte hotspotx, byte hotspoty)
		{
			Stream stream = Application.GetResourceStream(uri).Stream;
			byte[] data = new byte[stream.Length];
			stream.Read(data, 0, (int)(stream.Length));
			// These writes turn the header into cursor form: type 2 marks a cursor, and bytes 10
			// and 12 hold the low bytes of the first image's hotspot x and y.
			data[2] = 2;
			data[10] = hotspotx;
			data[12] = hotspoty;
			MemoryStream ms = new MemoryStream();
			ms.Write(data, 0, (int)(stream.Length));
			ms.Position = 0;
			return ms;
		}
	}
}
