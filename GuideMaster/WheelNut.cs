/*
 * Represents one nut as a black-outlined hexagon polygon whose fill follows its style, together
 * with the torque and result status recorded for it. Wheel positions the polygon on its canvas and
 * changes the style.
 */
namespace GuideMaster
{

    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class WheelNut
    {
        public enum NutStyle { Neutral, Active, Green, Red }

        private NutStyle nutStyle;

        public Polygon Nut { get; private set; }

        public Point Position { get; set; }

        public double Radius { get; set; }

        public double Torque { get; set; }

        public ResultStatus Status { get; set; }

        /// <summary>
        /// The setter recolours the polygon immediately; Neutral is gray, the same as the initial
        /// fill.
        /// </summary>
        public NutStyle Style
        {
            get { return this.nutStyle; }
            set
            {
                this.nutStyle = value;
                switch (this.nutStyle)
                {
                    case NutStyle.Active:
                        this.Nut.Fill = Brushes.Yellow;
                        break;
                    case NutStyle.Green:
                        this.Nut.Fill = Brushes.Lime;
                        break;
                    case NutStyle.Red:
                        this.Nut.Fill = Brushes.Red;
                        break;
                    case NutStyle.Neutral:
                        this.Nut.Fill = Brushes.Gray;
                        break;
                }
            }
        }

        public WheelNut(double size)
        {
            // Hexagon corners sit in a box 300 units wide. They are scaled by size/300 and shifted
            // left and up by Radius, so the shape sits around the point that Canvas.SetLeft and
            // SetTop give. For example, size 15 gives factor 0.05 and radius 7.5, so the first
            // corner is (-3.75, -7.5).
            int[,] nutPoints =
            {
                { 75, 0 },
                { 225, 0 },
                { 300, 130 },
                { 225, 260 },
                { 75, 260 },
                { 0, 130 },
            };

            double factor = size / 300.0;
            this.Radius = size / 2;
            Polygon polygon = new Polygon { StrokeThickness = 1, Stroke = Brushes.Black, Fill = Brushes.Gray };
            for (int i = 0; i < nutPoints.GetLength(0); i++)
            {
                polygon.Points.Add(new Point(nutPoints[i, 0] * factor - this.Radius, nutPoints[i, 1] * factor - this.Radius));
            }

            this.Nut = polygon;
            // A new nut starts with zero torque and an Unset result.
            this.Torque = 0;
            this.Status = ResultStatus.Unset;
        }

        private static System.Random random = new System.Random();
    }
}
