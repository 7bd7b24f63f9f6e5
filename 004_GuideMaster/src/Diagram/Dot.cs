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
            // Same value as DiagramBase.zIndexDot, which keeps dots above curves (40); change both
            // together.
            Panel.SetZIndex(dot, 50);
            return dot;
        }
    }
}
