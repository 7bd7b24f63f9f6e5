/*
 * Carries a WPF mouse event together with a point for handlers.
 */
using System.Windows;
using System.Windows.Input;

namespace GuideMaster.Graphics
{
	#region MyMouseEventArgs

	public class MyMouseEventArgs
	{
		public MouseEventArgs e;
		public Point p;
	}

	#endregion MyMouseEventArgs
}
