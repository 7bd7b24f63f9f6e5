/*
 * Builds a square canvas with a ring-shaped rim and one, four or five hexagonal nuts at fixed
 * percentage positions, and lets callers recolour the rim and each nut. A table chosen by nut
 * count gives the order in which nuts are worked. GetFirstNutNumber resets an internal cursor, and
 * GetNextNutNumber advances it, returning -1 after the last nut. AddLines overlays arrows joining
 * the nuts in that order, and RemLines takes them off again.
 */
namespace GuideMaster
{

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using GuideMaster.EVBEVEL;
    using System.Collections.Generic;

    // The Wheel class represents a canvas object showing the wheel with cars fasteners/nuts based on the wheel type
    // The nuts, wheel rim and line between the nuts can be modified interactively to follow the current status of the tightening operation

    public class Wheel
    {
        /// <summary>
        /// The numeric value equals the nut count. Unset and any unlisted value are built with four
        /// nuts.
        /// </summary>
        public enum WheelType
        {
            Unset = -1,
            OneNut = 1,
            FourNuts = 4,
            FiveNuts = 5
        };

        public enum RimModes { Neutral, Active, Green, Red }

        /// <summary>
        /// Position of a wheel; the value is its index in Car's wheel list and in the result arrays.
        /// </summary>
        public enum WheelPos { RightFront = 0, RightBack = 1, LeftBack = 2, LeftFront = 3 }

        private RimModes rimMode;

        /// <summary>
        /// The setter recolours the rim fill at once. The ring's gradient stroke is not affected.
        /// </summary>
        public RimModes RimMode
        {
            get { return this.rimMode; }
            set
            {
                this.rimMode = value;
                switch (this.rimMode)
                {
                    case RimModes.Active:
                        this.rim.Fill = Brushes.Yellow;
                        break;
                    case RimModes.Green:
                        this.rim.Fill = Brushes.Lime;
                        break;
                    case RimModes.Red:
                        this.rim.Fill = Brushes.Red;
                        break;
                    case RimModes.Neutral:
                        this.rim.Fill = Brushes.DarkGray;
                        break;
                }
            }
        }

        /// <summary>
        /// Nuts in creation order, so an index here is the row in AddNuts' position table. The
        /// order tables below hold indexes into this list.
        /// </summary>
        public List<WheelNut> wheelNuts;

        public Canvas WheelCanvas { get; private set; }

        public int Nuts { get; private set; }

        private WheelType Type { get; set; }

        private Ellipse rim;
        private double size;

        /// <summary>
        /// Cursor into the order table, used by GetFirstNutNumber and GetNextNutNumber.
        /// </summary>
        private int currentNut = 0;

        private Canvas lineCanvas;

        /// <summary>
        /// Judging by the positions in AddNuts, four nuts go top, bottom, left, right (crosswise).
        /// Five go in a star: top, lower right, upper left, upper right, lower left, skipping one
        /// neighbour each time.
        /// </summary>
        private int[] nutOrder1 = { 0 };
        private int[] nutOrder4 = { 0, 2, 3, 1 };
        private int[] nutOrder5 = { 0, 2, 4, 1, 3 };

        public Wheel(WheelType type, double size)
        {
            // A size of 0 falls back to WheelButton.DefaultSize.
            if (size == 0) size = WheelButton.DefaultSize;

            this.size = size;
            this.Type = type;
            this.Nuts = type switch
            {
                WheelType.OneNut => 1,
                WheelType.FourNuts => 4,
                WheelType.FiveNuts => 5,
                _ => 4,
            };

            this.wheelNuts = new List<WheelNut>();
            this.WheelCanvas = CreateCanvas();
        }

        /// <summary>
        /// A second call is ignored. The lines draw over the rim and nuts because they are added
        /// last.
        /// </summary>
        public void AddLines()
        {
            if (this.lineCanvas != null)
                return;

            this.lineCanvas = CreateLines(this.WheelCanvas);
            this.WheelCanvas.Children.Add(this.lineCanvas);
        }

        public void RemLines()
        {
            if (this.lineCanvas == null)
                return;

            this.WheelCanvas.Children.Remove(this.lineCanvas);
            this.lineCanvas = null;
        }

        /// <summary>
        /// Maps a position in the working order to a nut index. The index must be below the nut
        /// count or the array access throws; for example, with four nuts, index 1 gives nut 2.
        /// </summary>
        public int GetNutNumber(int index)
        {
            var nutOrder = this.wheelNuts.Count switch
            {
                1 => this.nutOrder1,
                4 => this.nutOrder4,
                5 => this.nutOrder5,
                _ => this.nutOrder4,
            };

            return nutOrder[index];
        }

        public int GetFirstNutNumber()
        {
            this.currentNut = 0;

            var nutOrder = this.wheelNuts.Count switch
            {
                1 => this.nutOrder1,
                4 => this.nutOrder4,
                5 => this.nutOrder5,
                _ => this.nutOrder4,
            };

            return nutOrder[this.currentNut];
        }

        /// <summary>
        /// With four nuts, the results after GetFirstNutNumber are 2, 3, 1, then -1. The cursor
        /// keeps counting past the end, so -1 repeats until reset.
        /// </summary>
        public int GetNextNutNumber()
        {
            this.currentNut++;
            if (this.currentNut >= this.wheelNuts.Count)
                return -1;

            var nutOrder = this.wheelNuts.Count switch
            {
                1 => this.nutOrder1,
                4 => this.nutOrder4,
                5 => this.nutOrder5,
                _ => this.nutOrder4,
            };

            return nutOrder[this.currentNut];
        }

        /// <summary>
        /// Indexes at or past the nut count are ignored.
        /// </summary>
        public void SetNut(int nutNum, WheelNut.NutStyle nutStyle)
        {
            if (nutNum >= this.wheelNuts.Count) return;

            this.wheelNuts[nutNum].Style = nutStyle;
        }

        public void SetAllNuts(WheelNut.NutStyle nutStyle)
        {
            this.wheelNuts.ForEach(nut => nut.Style = nutStyle);
        }

        /// <summary>
        /// Resets the rim and every nut to neutral colours; any lines stay.
        /// </summary>
        public void Clear()
        {
            this.SetAllNuts(WheelNut.NutStyle.Neutral);
            this.RimMode = RimModes.Neutral;
        }

        private Canvas CreateCanvas()
        {
            var canvas = new Canvas()
            {
                Margin = new Thickness(0),
                Width = this.size,
                Height = this.size,
            };

            this.rim = new Ellipse
            {
                Width = this.size,
                Height = this.size,
                StrokeThickness = this.size / 5,
                Fill = Brushes.DarkGray
            };

            RadialGradientBrush darkGrayBrush = new RadialGradientBrush();
            darkGrayBrush.GradientStops.Add(new GradientStop(Brushes.Black.Color, 0.6));
            darkGrayBrush.GradientStops.Add(new GradientStop(Brushes.Gray.Color, 0.8));
            darkGrayBrush.GradientStops.Add(new GradientStop(Brushes.Black.Color, 1.0));
            this.rim.Stroke = darkGrayBrush;

            canvas.Children.Add(this.rim);

            this.AddNuts(canvas, this.Type);

            return canvas;
        }

        private Canvas CreateLines(Canvas canvas)
        {
            // Any count other than five uses the four-nut order. With one nut the loop runs zero
            // times, so no arrows are drawn.
            var nutOrder = this.wheelNuts.Count == 5 ? this.nutOrder5 : this.nutOrder4;
            var lines = new Canvas();

            for (int line = 0; line < this.wheelNuts.Count - 1; line++)
            {
                var start = this.wheelNuts[nutOrder[line]];
                var end = this.wheelNuts[nutOrder[line + 1]];

                // Draws one arrow from each nut to the next in order, count minus one arrows in
                // all, between the centres stored in Position.
                ArrowLine lineShape = new ArrowLine(start.Position, end.Position);
                lines.Children.Add(lineShape.LineShape);
            }

            return lines;
        }

        private void AddNuts(Canvas canvas, WheelType type)
        {
            int[,] oneNut =
            {
                { 43, 43 },
            };

            int[,] fourNuts =
            {
                { 43, 25 },
                { 60, 43 },
                { 43, 60 },
                { 25, 43 },
            };

            int[,] fiveNuts =
            {
                { 43, 25 },
                { 60, 37 },
                { 52, 57 },
                { 32, 57 },
                { 25, 37  },
            };

            var actualnuts = type switch
            {
                WheelType.OneNut => oneNut,
                WheelType.FourNuts => fourNuts,
                WheelType.FiveNuts => fiveNuts,
                _ => fourNuts,
            };

            // Each nut is 15 percent of the wheel size. Table values are percentages of the size,
            // and adding the nut radius gives the point where WheelNut's radius-shifted polygon is
            // anchored. For example, with size 100 the radius is 7.5, so the first four-nut entry
            // (43,25) lands at (50.5, 32.5).
            for (int i = 0; i < actualnuts.GetLength(0); i++)
            {
                var nut = new WheelNut(15 * this.size / 100);

                var x = actualnuts[i, 0] * this.size / 100 + nut.Radius;
                var y = actualnuts[i, 1] * this.size / 100 + nut.Radius;
                nut.Position = new Point(x, y);

                Canvas.SetLeft(nut.Nut, x);
                Canvas.SetTop(nut.Nut, y);

                canvas.Children.Add(nut.Nut);

                this.wheelNuts.Add(nut);
            }
        }
    }
}
