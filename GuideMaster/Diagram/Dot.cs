/*
 * Builds filled circular ellipses for measure points from one brush held per instance; each GetDot
 * call returns a new shape, so one Dot can mark many points.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster.Diagram
{
    /// <summary>
    /// Ein Messpunkt
    /// </summary>
    public class Dot
    {
        private SolidColorBrush brush;
        public const int DefaultDotSize = 5;

        public Dot(SolidColorBrush brush)
        {
            this.brush = brush;
        }

        /// <summary>
        /// Messpunkt als Ellipse erzeugen
        /// </summary>
        /// <param name="size">Punktgrösse</param>
        /// <returns>Punkt als Ellipse</returns>
        public Ellipse GetDot(double size = DefaultDotSize)
        {
            var dot = new Ellipse
            {
                Width = size,
                Height = size,
                Fill = this.brush,
                SnapsToDevicePixels = false
            };
            // Z-index 50 sorts the dot above curves (40) and below the popup (60) among siblings
            // in one panel.
            Panel.SetZIndex(dot, DiagramBase.zIndexDot);
            return dot;
        }
    }
}
