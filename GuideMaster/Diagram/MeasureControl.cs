/*
 * Builds and drives the horizontal legend row for one measured curve: a show/hide check box, a
 * colour swatch, an info button and a delete button. CreatePanel must run first, because it stores
 * the measure id in each control's Tag. The click handlers read that Tag back to look up the
 * measure, or to tell the diagram which curve to hide or remove. The info button toggles a
 * non-modal MsgBox showing the curve's torque, angle and duration figures, placed beside the other
 * open info boxes, which GetMaxBox finds through each measure's own control panel. The infoBox
 * field is the only open/closed state, and CloseInfoBox resets it along with the button highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using MsgBoxDialog;

namespace GuideMaster.Diagram
{
	public class MeasureControl
	{
		/// <summary>
		/// Row built by CreatePanel; on a new instance it stays null until CreatePanel succeeds.
		/// </summary>
		public StackPanel stackPanel;

		private const int buttonWidth = 16;
		private const int buttonHeight = 16;
		private DiagramBase graphicsBase;
		private CheckBox checkBox;
		private Rectangle colorRectangle;
		private Button deleteButton;

		private Button infoButton;
		/// <summary>
		/// Open info window of this row, or null; other rows read it through GetMaxBox to place
		/// their own windows.
		/// </summary>
		private MsgBox infoBox;
		/// <summary>
		/// Background saved at creation so CloseInfoBox can undo the highlight set while the window
		/// is open.
		/// </summary>
		private System.Windows.Media.Brush infoButtonDefaultBackground;


		private Measure measure;

		public MeasureControl(DiagramBase graphicsBase, ListView parentPanel)
		{
			this.graphicsBase = graphicsBase;
		}

		/// <summary>
		/// Returns false and builds nothing when the id is outside 0..MaxMeasures-1. Every control
		/// gets the id as Tag, while visible labels use id + 1, so id 0 appears as curve 1.
		/// </summary>
		public bool CreatePanel(Measure measure)
		{
			this.measure = measure;
			var n = measure.Id;
			if ((n < 0) || (n >= DiagramBase.MaxMeasures))
				return false;

			stackPanel = new StackPanel();
			stackPanel.Tag = n;
			stackPanel.Orientation = Orientation.Horizontal;
			stackPanel.Margin = new Thickness(0);

			checkBox = new CheckBox();
			checkBox.Tag = n;
			checkBox.IsChecked = true;
			checkBox.Content = (n + 1).ToString();
			checkBox.ToolTip = Global.GetLoc("Execution_Diagram_HideShowCurve", n + 1);
			checkBox.Padding = new Thickness(4.0, -4.0, 0, 0);
			checkBox.Margin = new Thickness(4, 4, 4, 2);
			checkBox.MinWidth = 40;
			checkBox.HorizontalContentAlignment = HorizontalAlignment.Right;
			checkBox.Click += CurveOnOff_Click;
			stackPanel.Children.Add(checkBox);

			colorRectangle = new Rectangle();
			colorRectangle.Tag = n;
			colorRectangle.Width = buttonWidth;
			colorRectangle.Height = buttonHeight;
			colorRectangle.ToolTip = Global.GetLoc("Execution_Diagram_CurveColor", n + 1);
			colorRectangle.Fill = measure.Brush;
			colorRectangle.Stroke = System.Windows.Media.Brushes.Black;
			colorRectangle.StrokeThickness = 1;
			colorRectangle.Margin = new Thickness(14, 4, 4, 4);
			stackPanel.Children.Add(colorRectangle);


			// The tooltip control is filled on each opening by InfoButton_ToolTipOpening, so it
			// shows current values rather than those at creation time.
			ToolTip infoToolTip = new ToolTip();
			infoToolTip.Content = new UserControl_CurveInfo();
			infoToolTip.Padding = new Thickness(0);


			infoButton = new Button();
			infoButton.Tag = n;
			infoButton.Width = buttonWidth;
			infoButton.Height = buttonHeight;
			infoButton.Content = "i";
			infoButton.ToolTip = infoToolTip;
			infoButton.Click += InfoButton_Click;
			infoButton.ToolTipOpening += InfoButton_ToolTipOpening;
			// Keeps the info tooltip up for 10000 ms.
			ToolTipService.SetShowDuration(infoButton, 10000);
			infoButton.FontSize = 14;
			infoButton.FontWeight = System.Windows.FontWeights.Bold;
			infoButton.Padding = new Thickness(0, -3, 0, 0);
			infoButton.Margin = new Thickness(0, 4, 4, 4);
			infoButtonDefaultBackground = infoButton.Background;

			stackPanel.Children.Add(infoButton);


			deleteButton = new Button();
			deleteButton.Tag = n;
			deleteButton.Width = buttonWidth;
			deleteButton.Height = buttonHeight;
			deleteButton.Content = "×";
			deleteButton.ToolTip = Global.GetLoc("Execution_Diagram_DeleteCurve", n + 1);
			deleteButton.FontWeight = System.Windows.FontWeights.Bold;
			deleteButton.Padding = new Thickness(0.0, -5.0, 0, 0);
			deleteButton.Margin = new Thickness(0, 4, 4, 4);
			deleteButton.Click += RemoveCurve_Click;
			stackPanel.Children.Add(deleteButton);
			return true;
		}

		/// <summary>
		/// Acts as a toggle: while a window is open, a click closes it instead of opening another.
		/// </summary>
		private void InfoButton_Click(object sender, RoutedEventArgs e)
		{
			if (infoBox != null)
			{
				CloseInfoBox();
				return;
			}

			Button button = sender as Button;
			if (button == null)
				return;

			int id = (int)button.Tag;
			Measure m = Global.graphicsBase.measureList.FirstOrDefault(c => c.Id == id);
			if (m == null)
				return;

			UserControl_CurveInfo uc = new UserControl_CurveInfo();
			UpdateInfoContent(uc, m);

			MsgBox msgBox = new MsgBox();
			msgBox.AddUserControl(uc);
			msgBox.DontWaitForButton = true;
			msgBox.CloseOnEnter = false;
			msgBox.CalledOnClose = MsgBoxHasBeenClosed;

			// With no other info window open, the new one is offset from the main window.
			// Otherwise it goes right of the box GetMaxBox picks, and wraps below that box when
			// one more box of the same width would pass the main window's right edge. Example:
			// maxBox Left 100, Width 300 and main window Left 0, Width 600 give 700 > 600, so the
			// new box goes to Left 20 under maxBox.
			MsgBox maxBox = GetMaxBox(graphicsBase.measureList);

			if (maxBox == null)
			{
				msgBox.Left = Global.menuMain.Left + 20;
				msgBox.Top = Global.menuMain.Top + 50;
			}
			else
			{
				msgBox.Left = maxBox.Left + maxBox.Width;
				msgBox.Top = maxBox.Top;
				if (maxBox.Left + maxBox.Width + maxBox.Width > Global.menuMain.Left + Global.menuMain.Width)
				{
					msgBox.Left = Global.menuMain.Left + 20;
					msgBox.Top = maxBox.Top + maxBox.Height;
				}
			}

			msgBox.SetMainStackPanel(CreateStackPanel());
			infoBox = msgBox;



			infoBox.Show();


			// The highlight marks the window as open; CloseInfoBox restores the saved background.
			infoButton.Background = System.Windows.Media.Brushes.LightSkyBlue;
		}

		/// <summary>
		/// Scans every measure's row for an open info window and keeps the one whose Left or Top
		/// exceeds the current pick; returns null when none is open.
		/// </summary>
		private MsgBox GetMaxBox(List<Measure> measureList)
		{
			MsgBox maxBox = null;

			foreach (Measure measure in measureList)
			{
				MsgBox box = measure.ControlPanel.infoBox;
				if (box == null)
					continue;

				if (maxBox == null)
				{
					maxBox = box;
				}
				else if ((box.Left > maxBox.Left) || (box.Top > maxBox.Top))
				{
					maxBox = box;
				}
			}

			return maxBox;
		}

		/// <summary>
		/// Heading row for the info window: the curve number (id + 1) and a swatch in the curve's
		/// brush.
		/// </summary>
		private StackPanel CreateStackPanel()
		{
			StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };

			TextBlock textBlock = new TextBlock();
			textBlock.Text = String.Format("Kurve {0}", measure.Id + 1);
			textBlock.Margin = new Thickness(4);
			stackPanel.Children.Add(textBlock);

			colorRectangle = new Rectangle();
			colorRectangle.Width = buttonWidth;
			colorRectangle.Height = buttonHeight;
			colorRectangle.Fill = measure.Brush;
			colorRectangle.Stroke = System.Windows.Media.Brushes.Black;
			colorRectangle.StrokeThickness = 1;
			colorRectangle.Margin = new Thickness(14, 4, 4, 4);
			stackPanel.Children.Add(colorRectangle);

			return stackPanel;
		}

		/// <summary>
		/// Set as the MsgBox close callback, so closing the window itself also clears infoBox and
		/// the highlight.
		/// </summary>
		private void MsgBoxHasBeenClosed()
		{
			CloseInfoBox();
		}

		/// <summary>
		/// Does nothing when no window is open; otherwise closes it, clears the field and restores
		/// the button background.
		/// </summary>
		public void CloseInfoBox()
		{
			if (infoBox != null)
			{
				infoBox.Close(MessageBoxResult.None);
				infoBox = null;
				infoButton.Background = infoButtonDefaultBackground;
			}
		}

		private void InfoButton_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			Button button = sender as Button;
			if (button == null)
				return;

			ToolTip toolTip = button.ToolTip as ToolTip;
			if (toolTip == null)
				return;

			UserControl_CurveInfo uc = toolTip.Content as UserControl_CurveInfo;
			if (uc == null)
				return;

			int id = (int)(button.Tag);
			Measure m = Global.graphicsBase.measureList.FirstOrDefault(c => c.Id == id);
			if (m == null)
				return;

			UpdateInfoContent(uc, m);
		}

		/// <summary>
		/// Torque lines show only for variants that plot torque, and angle lines only for those
		/// that plot angle. Unlisted variants show both, and duration is always shown. Torque is
		/// rounded to 3 places and given the measure's unit, angle to 1 place and duration to 2,
		/// e.g. MaxTime 5.257 and MinTime 1.0 give "4.26s".
		/// </summary>
		private void UpdateInfoContent(UserControl_CurveInfo uc, Measure measure)
		{
			bool showTorque = false;
			bool showAngle = false;

			switch (graphicsBase.SelectedVariant)
			{
				case MenuExecution.DiagramVariant.TorqueSecond:
					showTorque = true;
					break;
				case MenuExecution.DiagramVariant.AngleSecond:
					showAngle = true;
					break;
				case MenuExecution.DiagramVariant.TorqueAngleSecond:
				case MenuExecution.DiagramVariant.TorqueAngle:
				case MenuExecution.DiagramVariant.AngleTorque:
					showTorque = true;
					showAngle = true;
					break;
				default:
					showTorque = true;
					showAngle = true;
					break;
			}


			Visibility torqueVisibility = showTorque ? Visibility.Visible : Visibility.Collapsed;
			Visibility angleVisibility = showAngle ? Visibility.Visible : Visibility.Collapsed;

			uc.WrenchTorque_TextBlock.Visibility = torqueVisibility;
			uc.WrenchTorquePre_TextBlock.Visibility = torqueVisibility;
			uc.MaxTorque_TextBlock.Visibility = torqueVisibility;
			uc.MaxTorquePre_TextBlock.Visibility = torqueVisibility;

			uc.WrenchAngle_TextBlock.Visibility = angleVisibility;
			uc.WrenchAnglePre_TextBlock.Visibility = angleVisibility;
			uc.MaxAngle_TextBlock.Visibility = angleVisibility;
			uc.MaxAnglePre_TextBlock.Visibility = angleVisibility;


			uc.WrenchTorque_TextBlock.Text = String.Format("{0}{1}", Math.Round(measure.WrenchTorque, 3), measure.UnitString);
			uc.MaxTorque_TextBlock.Text = String.Format("{0}{1}", Math.Round(measure.MaxTorque, 3), measure.UnitString);
			uc.WrenchAngle_TextBlock.Text = String.Format("{0}°", Math.Round(measure.WrenchAngle, 1));
			uc.MaxAngle_TextBlock.Text = String.Format("{0}°", Math.Round(measure.MaxAngle, 1));
			uc.Duration_TextBlock.Text = String.Format("{0}s", Math.Round(measure.MaxTime - measure.MinTime, 2));
		}


		/// <summary>
		/// Closes the info window before removal so none stays open for a removed curve, then
		/// clears the maximum warning.
		/// </summary>
		private void RemoveCurve_Click(object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			int index = (int)button.Tag;
			CloseInfoBox();
			graphicsBase.RemoveMeasure(index);
			Global.menuExecution.MaxWarning(false);
		}

		/// <summary>
		/// Hides or shows the curve named by the Tag id; a full diagram update follows only in the
		/// Visible auto-scale mode.
		/// </summary>
		private void CurveOnOff_Click(object sender, RoutedEventArgs e)
		{
			CheckBox box = (CheckBox)sender;
			int index = (int)box.Tag;
			bool isChecked = (bool)box.IsChecked;
			CloseInfoBox();
			graphicsBase.CurveOnOff(index, isChecked);

			if (graphicsBase.AutoScale == DiagramBase.AutoScaleMode.Visible)
				graphicsBase.UpdateAll();
		}
	}
}
