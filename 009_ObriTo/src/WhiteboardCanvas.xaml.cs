/*
 * Window that turns its DrawingCanvas Topmost on when it loses activation and off when it is
 * activated again, keeping it above other windows only while inactive.
 */
using System;
using System.Windows;

namespace ObriTo
{
	/// <summary>
	/// Interaction logic for WhiteboardCanvas.xaml
	/// </summary>
	public partial class WhiteboardCanvas : Window
	{
		public WhiteboardCanvas()
		{
			this.InitializeComponent();
		}

		private void DrawingCanvas_Deactivated(object sender, EventArgs e)
		{
			DrawingCanvas.Topmost = true;
		}

		private void DrawingCanvas_Activated(object sender, EventArgs e)
		{
			DrawingCanvas.Topmost = false;
		}
	}
}
