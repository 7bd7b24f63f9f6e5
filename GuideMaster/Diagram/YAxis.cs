/*
 * Builds the left-hand vertical axis of a diagram as a child canvas of the base canvas, and
 * rebuilds it on each Redraw. Redraw derives the axis length, and a tick spacing of one tenth of
 * the usable length, from the base canvas size and margins. CreateCanvas then measures the tick
 * labels to size its canvas, draws the axis line, ticks, labels, name, unit and an upward arrow,
 * and places the canvas so that the axis line starts at margin.Left. A second axis draws no ticks,
 * adds a degree sign to its labels and puts its name at the top over a dashed line.
 */
using SolteLor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AlredorBasics;

namespace GuideMaster.Diagram
{
    public class YAxis : Axis
	{
		public double RightMost
		{
			// This is the right edge of the 2-pixel axis line, because CreateCanvas places that
			// line's left edge at margin.Left.
			get { return margin.Left + 2; }
		}

		public double MaxMarkerTextWidth { get; private set; }



		// functions
		public YAxis(Canvas baseCanvas, Thickness margin) : base(baseCanvas, margin) { }

		public override void Redraw()
		{
			base.Redraw();

			// draws an axis to the left and top of the canvas
			if (baseCanvas == null || baseCanvas.ActualWidth == 0) { return; }

			// remove old axis
			if (canvas != null) { baseCanvas.Children.Remove(canvas); }

			// overwrite corresponding to the baseCanvas
			TotalLength = baseCanvas.ActualHeight - margin.Top - margin.Bottom;
			// Example: height 300 with top margin 20 and bottom margin 30 gives TotalLength 250,
			// MarkedLength 232 and MarkerDistance 23, and a ValueEnd of 50 gives a ValueIncrement
			// of 5.
			MarkedLength = TotalLength - 8 - 10;
			// With ValueEnd zero, the spacing and increment keep their previous values.
			if (ValueEnd != 0) {
				MarkerDistance = (Int32)(MarkedLength / 10);
				ValueIncrement = ValueEnd / 10;
			}

			canvas = CreateCanvas(TotalLength);
			canvas.Visibility = IsVisible ? Visibility.Visible : Visibility.Hidden;
			baseCanvas.Children.Add(canvas);
		}

		private Canvas CreateCanvas(double length)
		{
			// text around axis label
			var textShow = new TextBlock
			{
				Background = Brushes.White,
				FontSize = 12,
				Text = Name == null ? "" : Name
			};
			var rectShow = textShow.MeasureStringExt();

			var textShow2 = new TextBlock
			{
				Background = Brushes.White,
				FontSize = 12,
				Text = UnitString == null ? "" : "[" + UnitString + "]"
			};
			var rectShow2 = textShow2.MeasureStringExt();

			double spaceBetween = 2;
			double heightOfBoth = rectShow.Extent + rectShow2.Extent + spaceBetween;
			double maxShowTextLength = Math.Max(rectShow.Width, rectShow2.Width);

			// calulate value of first axis mark (starting from bottom)
			double valueOfMark = ValueStart;

			// find width of longest text
			MaxMarkerTextWidth = 0;
			// Marks run from the bottom (i = length) upward while i stays positive, so in the
			// example i = 250, 227, … 20 gives 11 marks; the MarkerDistance > 0 test keeps the
			// loop from running forever.
			for (int i = (int)length; MarkerDistance > 0 && i > 0; i -= MarkerDistance)
			{
				// This pass only measures, using the same rounding as the drawn labels, so that
				// the widest label can set the canvas width.
				var textWork = new TextBlock { Text = Math.Round(Basics.RoundActiveDigits(valueOfMark, 3), 2).ToString(), FontSize = 12 };
				var rectWork = textWork.MeasureStringExt();

				if (rectWork.Width > MaxMarkerTextWidth) { MaxMarkerTextWidth = rectWork.Width; }
				valueOfMark += ValueIncrement;
			}

			// calculate width of total canvas
			double widthCanvas = Math.Max(2 + MarkerLength + 4 + MaxMarkerTextWidth, 6 + maxShowTextLength);

			// canvas to hold and position axis label and markers
			var ca = new Canvas();
			// The width fits the axis line, tick, gap and widest label, or the name and unit
			// block, whichever is larger.
			ca.Height = length;
			ca.Width = widthCanvas;
			Panel.SetZIndex(ca, IsSecondAxis ? DiagramBase.zIndexAxes2 : DiagramBase.zIndexAxes);

			// line for the actual axis
			var axisLine = new Rectangle();
			axisLine.Width = 2;
			axisLine.Height = ca.Height;
			axisLine.Fill = axesBrush;
			// The axis line sits at the right edge of the canvas.
			Canvas.SetLeft(axisLine, widthCanvas - 2);
			Canvas.SetTop(axisLine, 0);
			ca.Children.Add(axisLine);
			Panel.SetZIndex(axisLine, zIndexAxis);

			valueOfMark = ValueStart;

			// label every MarkerDistance-th gridline
			for (int i = (Int32)ca.Height; MarkerDistance > 0 && i > 0; i -= MarkerDistance)
			{
				// Positions gets one entry per mark, in the same bottom-up order as the labels.
				Positions.Add(i+1);

				// line indicating value [these lines are not added to the canvas if we have a second axis]
				var indicatorLine = new Line()
				{
					X1 = 0,
					Y1 = 0,
					X2 = MarkerLength,
					Y2 = 0,
					Stroke = Brushes.Black,
					StrokeThickness = 2
				};
				Canvas.SetLeft(indicatorLine, widthCanvas - 2 - MarkerLength);
				// Ticks sit two pixels below i, so the bottom tick is at length + 2.
				Canvas.SetTop(indicatorLine, i+2);
				Panel.SetZIndex(indicatorLine, zIndexMarker);

				if (!IsSecondAxis) { ca.Children.Add(indicatorLine); }

				// With a zero ValueIncrement the ticks are drawn without labels.
				if (ValueIncrement != 0)
				{
					var textwork = new TextBlock()
					{
						Text = string.Format("{0}{1}", Math.Round(Basics.RoundActiveDigits(valueOfMark, 3), 2), IsSecondAxis ? "°" : ""),
						Padding = new Thickness(2, 0, 2, 0),
						Background = Brushes.White,
						FontSize = 12
					};
					var measureDot = textwork.MeasureStringExt("0");
					var rectWork = textwork.MeasureStringExt();

					Canvas.SetLeft(textwork, widthCanvas - 2 - MarkerLength - 4 - rectWork.Width);
					// Subtracting the baseline and adding half the height of a "0" centres the
					// digits vertically on the tick.
					Canvas.SetTop(textwork, Canvas.GetTop(indicatorLine) - rectWork.Baseline + measureDot.Extent / 2);
					Panel.SetZIndex(textwork, zIndexMarkerText);

					ca.Children.Add(textwork);

					valueOfMark += ValueIncrement;
				}
			}

			// find x-coordinate of text-place
			double xText = widthCanvas - 2 - 2 - maxShowTextLength;

			if (IsSecondAxis)
			{
				Canvas.SetLeft(textShow, -2);
				Canvas.SetTop(textShow, -6);
				Panel.SetZIndex(textShow, zIndexName);

				ca.Children.Add(textShow);

				var line = new Line()
				{
					X1 = 0, Y1 = 0, X2 = rectShow.Width + 10, Y2 = 0,
					Stroke = Brushes.Black, StrokeThickness = 1,
					StrokeDashArray = Global.graphicsBase.GetStrokeDashCollection(1),
					SnapsToDevicePixels = true
				};

				Canvas.SetLeft(line, Canvas.GetLeft(textShow));
				Canvas.SetTop(line, (int)(Canvas.GetTop(textShow) + rectShow.Baseline + 4));
				Panel.SetZIndex(line, 140);

				ca.Children.Add(line);
			}
			else
			{
				// show heading
				Canvas.SetLeft(textShow, xText + (maxShowTextLength - rectShow.Width) / 2);
				// Centres the name and unit block half a tick step below the topmost mark, between
				// the two highest marks; in the example that is about 250 − 230 + 11 = 31, minus
				// half the block height and 2.
				Canvas.SetTop(textShow, (int)ca.Height - MarkerDistance * 10 + MarkerDistance / 2 - heightOfBoth / 2 - 2);
				Panel.SetZIndex(textShow, zIndexName);

				ca.Children.Add(textShow);

				// show optional unit
				Canvas.SetLeft(textShow2, xText + (maxShowTextLength - rectShow2.Width) / 2);
				Canvas.SetTop(textShow2, Canvas.GetTop(textShow) + rectShow.Extent + spaceBetween);
				Panel.SetZIndex(textShow2, zIndexUnit);

				ca.Children.Add(textShow2);
			}

			// Arrow on the end of axis
			var axArrow = new Arrow(Arrow.ArrowDirection.Up, axesBrush);
			var arr = axArrow.GetArrow(axesArrowSize);
			Canvas.SetLeft(arr, Canvas.GetLeft(axisLine) + 1);
			Canvas.SetTop(arr, Canvas.GetTop(axisLine));
			Panel.SetZIndex(arr, zIndexAxis);

			ca.Children.Add(arr);

			// Shifting left by widthCanvas − 2 puts the axis line's left edge exactly at
			// margin.Left, with the labels extending into the margin.
			Canvas.SetLeft(ca, margin.Left - widthCanvas + 2);
			Canvas.SetTop(ca, margin.Top);

			return ca;
		}
	}
}
