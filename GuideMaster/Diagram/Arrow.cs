/*
 * Builds a filled triangle used as an arrowhead that points right or up. Its coordinates are
 * relative to the polygon's own origin, so the arrow goes wherever the polygon is placed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster.Diagram
{
    public class Arrow
    {
        private ArrowDirection direction;
        private SolidColorBrush brush;

        public Arrow(ArrowDirection dir, SolidColorBrush brush)
        {
            this.direction = dir;
            this.brush = brush;
        }


        public enum ArrowDirection { Right, Up }

        /// <summary>
        /// With size 8 and Right, the points are (0,-4), (8,0) and (0,4): the base lies on the
        /// y-axis and the tip is at x=8. Up turns this so the tip is at y=-8, because WPF y grows
        /// downward.
        /// </summary>
        public Polygon GetArrow(double size)
        {
            Polygon p = new Polygon();
            p.Points = new PointCollection();
            switch (direction)
            {
                case ArrowDirection.Right:
                    p.Points.Add(new Point(0, -size / 2));
                    p.Points.Add(new Point(size, 0));
                    p.Points.Add(new Point(0, size / 2));
                    break;
                case ArrowDirection.Up:
                    p.Points.Add(new Point(-size / 2, 0));
                    p.Points.Add(new Point(0, -size));
                    p.Points.Add(new Point(size / 2, 0));
                    break;
            }
            p.Fill = brush;
            return p;
        }

    }
}
