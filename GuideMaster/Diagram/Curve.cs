/*
 * Draws one series of measure points onto a WPF canvas of a DiagramBase, as a polyline with a dot
 * per point, and keeps every shape it adds so it can remove them again. ReDraw rebuilds the
 * finished curve from the point list, while DrawLive adds single segments through the canvas
 * dispatcher; UnDraw clears both kinds. Values become pixels through the axes of the DiagramBase:
 * value times MarkerDistance divided by ValueIncrement, with Y measured up from the canvas bottom.
 * Hovering a dot shows the DiagramBase's popup text block with that point's values.
 */
using MyDebug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static GuideMaster.MenuExecution;

namespace GuideMaster.Diagram
{
    public class Curve
    {
        private bool showDots = false;

        /// <summary>
        /// The setter applies the choice at once to dots already on the canvas; dots drawn later
        /// get it from ReDraw.
        /// </summary>
        public bool ShowDots
        {
            get
            {
                return showDots;
            }
            set
            {
                showDots = value;
                ShowAllDots(value);
            }
        }

        /// <summary>
        /// Starts at -1, set in the constructor.
        /// </summary>
        public int Id { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// A second curve is plotted against YAxis2, drawn dashed, and drawn only in the
        /// TorqueAngleSecond variant.
        /// </summary>
        public bool IsSecond { get; set; }

        /// <summary>
        /// Holds the dots in the order of measurePointList, followed by the polyline; MouseOverDot
        /// finds a point's index from this order.
        /// </summary>
        private List<Shape> shapeList;
        /// <summary>
        /// Segments from DrawLive are kept apart so UnDrawLive can drop them without touching the
        /// finished curve.
        /// </summary>
        private List<Shape> liveList;
        private readonly DiagramBase graphicsBase;

        /// <summary>
        /// The list is kept by reference, so ReDraw plots whatever it holds at the time of the
        /// call.
        /// </summary>
        private List<MeasurePoint> measurePointList;
        private SolidColorBrush brush;

        public Curve(DiagramBase graphicsBase, List<MeasurePoint> measurePointList, SolidColorBrush brush)
        {
            this.graphicsBase = graphicsBase;
            this.measurePointList = measurePointList;
            this.brush = brush;

            Id = -1;
            IsVisible = true;

            shapeList = new List<Shape>();
            liveList = new List<Shape>();
            // Must come after shapeList is created, because the ShowDots setter walks shapeList.
            ShowDots = graphicsBase.ShowDots;
        }

        private delegate void LiveDelegate();

        public void DrawLive(Canvas canvas, MeasurePoint p1, MeasurePoint p2)
        {
            // BeginInvoke queues the drawing on the canvas's UI thread and returns before the line
            // exists, so a caller on another thread can feed points.
            canvas.Dispatcher.BeginInvoke((LiveDelegate)(() =>
            {
                try
                {
                    Line l = new Line();
                    // Example: Time 2, MarkerDistance 50 and ValueIncrement 0.5 give X = 2 * 50 /
                    // 0.5 = 200 pixels.
                    l.X1 = p1.Time * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement;
                    l.X2 = p2.Time * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement;

                    // A variant matching no case leaves Y1 and Y2 at 0, the top edge of the
                    // canvas.
                    switch (graphicsBase.SelectedVariant)
                    {
                        case DiagramVariant.TorqueSecond:
                        case DiagramVariant.TorqueAngleSecond:
                            // Y counts from the bottom: ActualHeight 400, torque 10,
                            // MarkerDistance 50, ValueIncrement 5 give 400 - 100 = 300.
                            l.Y1 = canvas.ActualHeight - p1.Torque * graphicsBase.axes.YAxis.MarkerDistance / graphicsBase.axes.YAxis.ValueIncrement;
                            l.Y2 = canvas.ActualHeight - p2.Torque * graphicsBase.axes.YAxis.MarkerDistance / graphicsBase.axes.YAxis.ValueIncrement;
                            break;
                        case DiagramVariant.AngleSecond:
                            l.Y1 = canvas.ActualHeight - p1.Angle * graphicsBase.axes.YAxis.MarkerDistance / graphicsBase.axes.YAxis.ValueIncrement;
                            l.Y2 = canvas.ActualHeight - p2.Angle * graphicsBase.axes.YAxis.MarkerDistance / graphicsBase.axes.YAxis.ValueIncrement;
                            break;
                    }

                    l.StrokeThickness = 1;
                    // Live segments are always black, whatever brush the curve uses.
                    l.Stroke = Brushes.Black;
                    Panel.SetZIndex(l, DiagramBase.zIndexCurve);

                    liveList.Add(l);
                    canvas.Children.Add(l);

                    // The angle segment on the second axis is added in gray only when both points
                    // carry a nonzero angle.
                    if (graphicsBase.SelectedVariant == DiagramVariant.TorqueAngleSecond && p1.Angle != 0 && p2.Angle != 0)
                    {
                        l = new Line();
                        l.X1 = p1.Time * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement;
                        l.Y1 = canvas.ActualHeight - p1.Angle * graphicsBase.axes.YAxis2.MarkerDistance / graphicsBase.axes.YAxis2.ValueIncrement;
                        l.X2 = p2.Time * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement;
                        l.Y2 = canvas.ActualHeight - p2.Angle * graphicsBase.axes.YAxis2.MarkerDistance / graphicsBase.axes.YAxis2.ValueIncrement;

                        l.StrokeThickness = 1;
                        l.Stroke = Brushes.Gray;
                        Panel.SetZIndex(l, DiagramBase.zIndexCurve);

                        liveList.Add(l);
                        canvas.Children.Add(l);
                    }
                }
                catch (Exception)
                {

                }
            }));
        }

        public void UnDrawLive(Canvas canvas)
        {
            while (liveList.Count > 0) // hier KEIN Foreach
            {
                // Shapes are taken from the front until the list is empty; enumerating liveList
                // with foreach while removing from it would throw.
                var shape = liveList[0];
                liveList.RemoveAt(0);
                canvas.Children.Remove(shape);
            }
        }

        public void ReDraw(Canvas canvas)
        {
            if (canvas == null) return;
            // Clearing first keeps repeated ReDraw calls from stacking duplicate shapes, and it
            // also removes the live segments the finished curve replaces.
            UnDraw(canvas);

            // In other variants a second curve stays cleared.
            if (IsSecond && graphicsBase.SelectedVariant != DiagramVariant.TorqueAngleSecond) return;


            List<Point> pList = new List<Point>();
            foreach (var m in measurePointList)
            {
                // GetXY supplies the plotted values for this curve's axis; the text postfix is
                // only used for the popup.
                graphicsBase.GetXY(m, out double x, out double y, out string textPostfix, IsSecond);
                var axis = IsSecond ? graphicsBase.axes.YAxis2 : graphicsBase.axes.YAxis;
                x = x * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement;
                y = canvas.ActualHeight - y * axis.MarkerDistance / axis.ValueIncrement;
                Point p = new Point(x, y);
                pList.Add(p);
            }

            // Dots are added before the polyline, so the i-th ellipse in shapeList belongs to the
            // i-th measure point.
            Dot dot = new Dot(brush);
            foreach (Point p in pList)
            {
                Ellipse dotShape = dot.GetDot(Dot.DefaultDotSize);
                Canvas.SetLeft(dotShape, p.X - dotShape.Width / 2);
                Canvas.SetTop(dotShape, p.Y - dotShape.Height / 2);
                canvas.Children.Add(dotShape);
                shapeList.Add(dotShape);
                dotShape.MouseEnter += new MouseEventHandler(E_MouseEnter);
                dotShape.MouseLeave += new MouseEventHandler(E_MouseLeave);
            }
            // Applies the current ShowDots choice to the dots just created.
            ShowAllDots(ShowDots);

            Polyline p2 = new Polyline();
            p2.Points = new PointCollection(pList);
            p2.StrokeThickness = 1;
            p2.Stroke = brush;
            p2.StrokeDashCap = PenLineCap.Flat;
            if (IsSecond)
            {
                // The dash pattern tells the second curve apart from the first one.
                p2.StrokeDashArray = graphicsBase.GetStrokeDashCollection(p2.StrokeThickness);
            }
            Panel.SetZIndex(p2, DiagramBase.zIndexCurve);
            canvas.Children.Add(p2);
            shapeList.Add(p2);
        }

        private void E_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseOverDot(sender, false);
        }

        private void E_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverDot(sender, true);
        }

        private void MouseOverDot(object sender, bool isOver)
        {
            Ellipse el = (Ellipse)sender;

            if (isOver)
            {
                // Starts at -1 so the first ellipse gets index 0; the polyline is skipped because
                // only ellipses are counted.
                int shapeCounter = -1;
                foreach (Shape shape in shapeList)
                {
                    if (shape.GetType() == typeof(Ellipse))
                    {
                        shapeCounter++;
                        if ((shape as Ellipse) == el)
                        {
                            // Guards the index, since the shared point list can hold fewer points
                            // than were drawn.
                            if (shapeCounter < 0 || shapeCounter >= measurePointList.Count)
                            {
                                break;
                            }

                            graphicsBase.GetXY(measurePointList[shapeCounter], out double x, out double y, out string textPostfix, IsSecond);

                            TextBlock tb = graphicsBase.PopupTextBlock;
                            tb.Foreground = brush;
                            tb.Background = Brushes.White;
                            tb.Text = $"{Math.Round(x, 2)}{graphicsBase.axes.XAxis.UnitString} {y}{textPostfix}";
                            FormattedText text = SolteLor.Misc.MeasureStringExt(tb, null);

                            // Canvas.GetLeft gives the dot's left edge, so the text is centered
                            // there, then kept inside innerCanvas: width 500, text width 120 and
                            // left 420 move left to 380.
                            double left = Canvas.GetLeft(el) - text.Width / 2;
                            double width = text.Width + tb.Margin.Left + tb.Margin.Right;
                            if (left < 0) left = 0;
                            if (left + width > graphicsBase.innerCanvas.Width) left = graphicsBase.innerCanvas.Width - width;
                            Canvas.SetLeft(tb, left);

                            double top = Canvas.GetTop(el) - text.Height - el.Height / 2 - tb.Margin.Bottom;
                            // Text that would leave the top is moved below the dot: top -10,
                            // CursorHeight 32 and text height 16 give 38, clear of the cursor.
                            if (top < 0) top = top + SystemParameters.CursorHeight + text.Height;
                            Canvas.SetTop(tb, top);

                            tb.Visibility = Visibility.Visible;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Leaving any dot hides the popup, whichever dot showed it.
                graphicsBase.PopupTextBlock.Visibility = Visibility.Hidden;
            }
        }

        public void UnDraw(Canvas canvas)
        {
            // Live segments are removed too, so one call empties the canvas of this curve.
            UnDrawLive(canvas);
            while (shapeList.Count > 0) // hier KEIN Foreach
            {
                var shape = shapeList[0];
                shapeList.RemoveAt(0);
                canvas.Children.Remove(shape);
            }
        }

        private void ShowAllDots(bool show)
        {
            foreach (var shape in shapeList)
            {
                Ellipse el = shape as Ellipse;
                if (el != null)
                {
                    // Collapsed dots take no layout room and are not hit-tested, so hidden dots
                    // raise no popup.
                    el.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                }
            }

        }

        /// <summary>
        /// Builds a fixed figure from (10,100): the four points form two quadratic segments, each a
        /// control point followed by an end point.
        /// </summary>
        public Path PolyQuadraticBezierSegmentExample()
        {
            PathFigure pf = new PathFigure();
            pf.StartPoint = new Point(10, 100);

            PointCollection polyPointCollection = new PointCollection(4);
            polyPointCollection.Add(new Point(200, 200));
            polyPointCollection.Add(new Point(300, 100));
            polyPointCollection.Add(new Point(0, 200));
            polyPointCollection.Add(new Point(30, 400));

            PolyQuadraticBezierSegment pqbs = new PolyQuadraticBezierSegment();
            pqbs.Points = polyPointCollection;

            PathSegmentCollection psc = new PathSegmentCollection();
            psc.Add(pqbs);
            pf.Segments = psc;

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);

            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;

            Path p = new Path();
            p.Stroke = Brushes.Black;
            p.StrokeThickness = 1;
            p.Data = pg;
            return p;
        }

        /// <summary>
        /// The six points form two cubic segments, each two control points followed by an end
        /// point, starting from (10,100).
        /// </summary>
        public Path PolyBezierSegmentExample()
        {
            PathFigure pf = new PathFigure();
            pf.StartPoint = new Point(10, 100);

            PointCollection polyPointCollection = new PointCollection(6);
            polyPointCollection.Add(new Point(0, 0));
            polyPointCollection.Add(new Point(200, 0));
            polyPointCollection.Add(new Point(300, 100));
            polyPointCollection.Add(new Point(300, 0));
            polyPointCollection.Add(new Point(400, 0));
            polyPointCollection.Add(new Point(600, 100));

            PolyBezierSegment pbs = new PolyBezierSegment();
            pbs.Points = polyPointCollection;

            PathSegmentCollection psc = new PathSegmentCollection();
            psc.Add(pbs);
            pf.Segments = psc;

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);

            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;

            Path p = new Path();
            p.Stroke = Brushes.Black;
            p.StrokeThickness = 1;
            p.Data = pg;
            return p;
        }
    }
}
