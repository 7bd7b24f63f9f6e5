/*
 * Creates one horizontal axis and two vertical axes on the same canvas and margin, with the second
 * vertical axis flagged as secondary. Redraw must draw the first vertical axis before the second.
 */
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster.Diagram
{
    public class Axes
    {
        private readonly Canvas baseCanvas;
        private readonly Thickness margin;

        public XAxis XAxis { get; set; }
        public YAxis YAxis { get; set; }
        public YAxis YAxis2 { get; set; }

        public Axes(Canvas baseCanvas, Thickness margin)
        {
            this.baseCanvas = baseCanvas;
            this.margin = margin;

            this.XAxis = new XAxis(baseCanvas, margin);
            this.YAxis = new YAxis(baseCanvas, margin);
            this.YAxis2 = new YAxis(baseCanvas, margin);
            this.YAxis2.IsSecondAxis = true;
        }

        public void Redraw()
        {
            this.XAxis.Redraw();
            this.YAxis.Redraw();
            // Reads YAxis's marker text width, which is only current after its Redraw above. For
            // example, marker length 6 and text width 30 give 2+6+2+30+2 = 42.
            YAxis2.MarkerLength = 2 + this.YAxis.MarkerLength + 2 + this.YAxis.MaxMarkerTextWidth + 2;
            YAxis2.Redraw();
        }
    }
}
