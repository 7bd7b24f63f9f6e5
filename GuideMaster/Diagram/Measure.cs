/*
 * Holds the sampled time, torque and angle points of one measurement and draws them as two curves
 * on the diagram canvas. Both curves share one point list, the second flagged IsSecond, and the
 * colour comes from the measurement's Id. Points added one at a time are drawn live as a segment
 * from the previous point. ReDraw and UnDraw redraw or remove the whole curves, and a hidden
 * measurement skips drawing but can still be undrawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace GuideMaster.Diagram
{
    public class Measure
    {
        private bool showDots;

        public int Id { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// These aggregates throw on an empty point list, because Enumerable.Min and Max need at
        /// least one element.
        /// </summary>
        public double MinTime => measurePointList.Min(p => p.Time);
        public double MaxTime => measurePointList.Max(p => p.Time);

        public double MaxTorque => measurePointList.Max(p => p.Torque);
        public double MaxAngle => measurePointList.Max(p => p.Angle);

        public string UnitString => GetUnitString();

        public MeasureControl ControlPanel { get; set; }

        private readonly DiagramBase graphicsBase;
        private readonly List<Curve> curveList;
        private readonly List<MeasurePoint> measurePointList;

        public List<MeasurePoint> MeasurePointList => measurePointList;

        public double WrenchTorque { get; set; }
        public double WrenchAngle { get; set; }

        public bool ShowDots
        {
            get { return showDots; }
            // The new flag is pushed to every curve.
            set
            {
                showDots = value;
                foreach (Curve curve in curveList)
                    curve.ShowDots = value;
            }
        }

        public SolidColorBrush Brush
        {
            // Ids outside the palette, negative ones included, fall back to red. For example, Id 1
            // gives DodgerBlue and Id 20 gives red.
            get { return Id < 0 || Id >= brushes.Length ? Brushes.Red : brushes[Id]; }
        }

        public Measure(DiagramBase graphicsBase) : this(graphicsBase, -1) { }

        public Measure(DiagramBase graphicsBase, int id)
        {
            this.graphicsBase = graphicsBase;
            // A negative id asks the diagram for a free one. Brush is read after this line, so it
            // matches the final Id.
            Id = id < 0 ? graphicsBase.GetFreeMeasureId() : id;
            IsVisible = true;

            measurePointList = new List<MeasurePoint>();

            curveList = new List<Curve>();
            Curve curve;
            
            // Both curves receive the same point list, so each added point appears in both.
            curve = new Curve(graphicsBase, measurePointList, Brush) {Id = 0};
            curveList.Add(curve);

            curve = new Curve(graphicsBase, measurePointList, Brush) { Id = 1, IsSecond = true};
            curveList.Add(curve);
        }

        /// <summary>
        /// Takes the unit name from the current tightening, then from the current tool, and
        /// otherwise returns empty.
        /// </summary>
        private string GetUnitString()
        {
            if (graphicsBase == null) return "";

            if (graphicsBase.CurrentTightening != null)
                return MeasureUnit.GetUnitName(graphicsBase.CurrentTightening.Unit);

            if (graphicsBase.CurrentTool != null)
                return MeasureUnit.GetUnitName(graphicsBase.CurrentTool.Unit);

            return "";
        }

        public void AddPoint(double second, double torque)
        {
            // Points added without an angle get angle 0.
            AddPoint(second, torque, 0);
        }

        public void AddPoint(double time, double torque, double angle)
        {
            AddPoint(new MeasurePoint(time, torque, angle));
        }

        private void AddPoint(MeasurePoint point)
        {
            measurePointList.Add(point);

            // Live drawing needs a previous point and is skipped once the diagram holds
            // MaxMeasures or more measures. The point is still stored for later redraws.
            if (measurePointList.Count < 2 || graphicsBase.Measures >= DiagramBase.MaxMeasures) return;
            DrawLive(graphicsBase.innerCanvas, measurePointList[measurePointList.Count - 2], measurePointList[measurePointList.Count - 1]);
        }

        private void DrawLive(Canvas canvas, MeasurePoint p1, MeasurePoint p2)
        {
            if (!IsVisible) return;

            foreach (Curve curve in curveList)
                curve.DrawLive(canvas, p1, p2);
        }

        public void ReDraw(Canvas canvas)
        {
            if (!IsVisible) return;

            foreach (Curve curve in curveList)
                curve.ReDraw(canvas);
        }

        public void UnDraw(Canvas canvas)
        {
            foreach (Curve curve in curveList)
                curve.UnDraw(canvas);
        }

        /// <summary>
        /// One colour per measure Id; its 20 entries set how many Ids get their own colour.
        /// </summary>
        private static readonly SolidColorBrush[] brushes =
            {
                Brushes.LimeGreen,
                Brushes.DodgerBlue,

                Brushes.DarkGoldenrod,
                Brushes.DarkOrange,
                Brushes.DarkTurquoise,
                Brushes.DarkOrchid,
                Brushes.Olive,
                Brushes.Violet,
                Brushes.Fuchsia,
                Brushes.DarkCyan,
                Brushes.YellowGreen,
                Brushes.PaleVioletRed,
                Brushes.ForestGreen,
                Brushes.Crimson,
                Brushes.SlateGray,
                Brushes.RoyalBlue,
                Brushes.Green,
                Brushes.RosyBrown,
                Brushes.DarkKhaki,
                Brushes.SteelBlue
            };
    }
}
