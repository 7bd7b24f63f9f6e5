/*
 * Draws the diagram's horizontal axis on its own canvas placed inside the base canvas: a base bar,
 * an arrow, the name with unit, and tick marks with their values. Redraw has to run whenever the
 * base canvas size or the value range changes. It removes the previous axis canvas, recomputes
 * lengths and tick spacing, and adds a freshly built canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SolteLor;

namespace GuideMaster.Diagram
{
	public class XAxis: Axis
	{
		/// <summary>
		/// Y coordinate of the axis line, measured from the top of the base canvas: the bottom
		/// margin above its lower edge.
		/// </summary>
		public double TopMost => baseCanvas.ActualHeight - margin.Bottom;

		public XAxis(Canvas baseCanvas, Thickness margin): base(baseCanvas, margin)
		{
		}

		/// <summary>Wird aufgerufen, wenn der Wertebereich sich geändert hat.</summary>
		public override void Redraw()
		{
			base.Redraw();

			if (canvas != null)
				baseCanvas.Children.Remove(canvas);

			// Before the base canvas has a width nothing is drawn, and the old axis canvas stays
			// removed.
			if ((baseCanvas == null) || (baseCanvas.ActualWidth == 0))
				return;

			TotalLength = baseCanvas.ActualWidth - margin.Left - margin.Right;
			// Ticks span the total length minus 18 px.
			MarkedLength = TotalLength - 8 - 10;

			// With ValueEnd 0 the spacing and increment from the previous redraw are kept.
			// Otherwise there are ten equal steps: MarkedLength 500 gives MarkerDistance 50, and
			// ValueEnd 20 gives ValueIncrement 2.
			if (ValueEnd != 0)
			{
				MarkerDistance = (int)(MarkedLength / 10);
				ValueIncrement = ValueEnd / 10;
			}

			canvas = CreateCanvas(TotalLength);
			baseCanvas.Children.Add(canvas);
		}

		/// <summary>Erzeugt ein parentPanel, das grafisch die gesamte Achse darstellt.</summary>
		private Canvas CreateCanvas(double length)
		{
			// Das parentPanel, auf das wir alle Komponenten malen
			Canvas parentPanel = new Canvas();
			parentPanel.Width = length;
			parentPanel.Height = 2 + MarkerLength;
			Canvas.SetLeft(parentPanel, margin.Left);
			Canvas.SetTop(parentPanel, baseCanvas.ActualHeight - margin.Bottom);
			Panel.SetZIndex(parentPanel, DiagramBase.zIndexAxes);

			// Der Boden der Achse
			Rectangle bottom = new Rectangle();
			bottom.Height = 2;
			bottom.Width = parentPanel.Width;
			bottom.Fill = axesBrush;
			Canvas.SetLeft(bottom, 0);
			Canvas.SetTop(bottom, 0);
			Panel.SetZIndex(bottom, zIndexAxis);
			parentPanel.Children.Add(bottom);

			// X-Achsen-Beschriftung
			TextBlock message = new TextBlock();
			message.FontSize = 12;
			message.Text = (string.IsNullOrEmpty(UnitString)) ? Name : Name + " [" + UnitString + "]";
			message.Background = Brushes.White;
			message.Padding = new Thickness(2, 0, 2, 0);

			FormattedText formattedText = message.MeasureStringExt(null);
			// Centres the label over the middle of the tenth tick interval: with MarkerDistance 50
			// that is 500 - 25 = 475, minus half the label width.
			Canvas.SetLeft(message, MarkerDistance * 10 - MarkerDistance / 2 - formattedText.Width / 2);
			Canvas.SetTop(message, 15 - formattedText.Baseline);
			Panel.SetZIndex(message, zIndexName);
			parentPanel.Children.Add(message);

			// Der Pfeil an der Achse
			Arrow arrow = new Arrow(Arrow.ArrowDirection.Right, axesBrush);
			Polygon p = arrow.GetArrow(axesArrowSize);
			Canvas.SetLeft(p, Canvas.GetLeft(bottom) + bottom.Width);
			Canvas.SetTop(p, Canvas.GetTop(bottom) + 1);
			Panel.SetZIndex(p, zIndexAxis);
			parentPanel.Children.Add(p);

			double value = ValueStart;
			// Places a tick every MarkerDistance px while below MarkedLength; a zero distance
			// skips the loop, which would otherwise never advance. Each tick reads ValueStart plus
			// its index times ValueIncrement.
			for (int j = 0; MarkerDistance > 0 && j < MarkedLength; j += MarkerDistance)
			{
				// Records each tick position shifted 3 px left of its mark.
				Positions.Add(j - 2 - 1);

				// Eine Markierung auf der Achse
				Rectangle marker = new Rectangle();
				marker.Width = 2;
				marker.Height = MarkerLength;
				marker.Fill = axesBrush;
				Canvas.SetLeft(marker, j);
				Canvas.SetTop(marker, 2);
				Panel.SetZIndex(marker, zIndexMarker);

				// Darunter die Zahl
				TextBlock zahl = new TextBlock();
				zahl.FontSize = 12;
				zahl.Text = Math.Round(value, 2).ToString();
				double width = zahl.MeasureString(null);
				Canvas.SetLeft(zahl, Canvas.GetLeft(marker) - width / 2 + 1);
				Canvas.SetTop(zahl, Canvas.GetTop(marker) + 4);
				Panel.SetZIndex(zahl, zIndexMarkerText);

				value += ValueIncrement;

				// Marker und Zahl an die Achse anfügen
				parentPanel.Children.Add(marker);

				// With a zero increment every tick would show the same number, so only the marks
				// are drawn.
				if (ValueIncrement != 0)
					parentPanel.Children.Add(zahl);
			}

			return parentPanel;
		}
	}
}
