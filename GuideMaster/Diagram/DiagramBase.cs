/*
 * Draws a WPF diagram of tightening measurements: a base canvas holds the axes, and a clipped
 * inner canvas on top of it holds the curves, limit lines, grid and a hidden popup. Up to 20
 * measures are kept sorted by Id, and each one's control panel sits at the same index in the list
 * view. Changing the tool, tightening, variant or auto-scale mode goes through UpdateAll.
 * UpdateAll sets the axis names, units and end values from the current limits or curve maxima,
 * then calls RedrawAll. RedrawAll re-places the inner canvas and redraws measures, limits and grid
 * in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlredorBasics;

namespace GuideMaster.Diagram
{
    /// <summary>
    /// Basisklasse für Diagramme
    /// </summary>
    public class DiagramBase
    {
        // Z-Index pour assurer que les couches supérieures restent au top
        public const int zIndexBaseCanvas = 10; 
        /// <summary>
        /// Higher values are drawn above lower ones, so the inner canvas (20) sits over the base
        /// canvas (10), and inside it the grid, limits, curves, dots and popup stack upward.
        /// </summary>
        public const int zIndexCurveCanvas = 20;
        public const int zIndexGrid = 25;
        public const int zIndexLimit = 27;
        public const int zIndexAxes2 = 29;
        public const int zIndexAxes = 30;
        public const int zIndexCurve = 40;
        public const int zIndexDot = 50;
        public const int zIndexPopup = 60;

        /// <summary>
        /// Outer canvas that holds the axes and hosts innerCanvas as a child; its actual size
        /// drives the inner area.
        /// </summary>
        private readonly Canvas baseCanvas;
        /// <summary>
        /// Clipped drawing area for curves, limits, grid and popup, positioned inside the axis
        /// padding by BaseCanvasSizeChanged.
        /// </summary>
        public Canvas innerCanvas;
        private System.Windows.Controls.ListView controlListView;
        public Axes axes;
        /// <summary>
        /// Pixel padding between the base canvas edge and the plot area, passed to Axes and reused
        /// by GetInnerArea.
        /// </summary>
        private const int axesOffsetLeft = 64;
        private const int axesOffsetTop = 14;
        private const int axesOffsetRight = 14;
        private const int axesOffsetBottom = 24;

        public enum AutoScaleMode
        {
            Off = 0,
            Visible = 1,
            All = 2
        }

        public bool ShowGrid { get; set; }
        public bool ShowLimits { get; set; }
        public bool ShowDots { get; set; }
        public bool MultipleMeasures { get; set; }
        public AutoScaleMode AutoScale { get; set; }
        /// <summary>
        /// Raised after every add or remove of a measure, once the list and list view already
        /// agree.
        /// </summary>
        public System.Action MeasureListChanged;
        public Grid grid;

        private GmTool currentTool;
        public GmTool CurrentTool
        {
            get => currentTool;
            set
            {
                // Reassigning the same tool skips the full rescale and redraw.
                if (value != currentTool)
                {
                    currentTool = value;
                    UpdateAll();
                }
            }
        }

        private GmTightening currentTightening;
        public GmTightening CurrentTightening
        {
            get => currentTightening;
            set
            {
                // Unlike CurrentTool, every assignment rescales and redraws, even when the
                // tightening is unchanged.
                currentTightening = value;
                UpdateAll();
            }
        }
        public MenuExecution.DiagramVariant SelectedVariant { get; set; }
        /// <summary>
        /// Time axis end in seconds when auto-scale does not apply; defaults to 10 in the
        /// constructor.
        /// </summary>
        public double SelectedSeconds { get; set; }
        /// <summary>
        /// Kept sorted by ascending Id; index i here matches item i in the control list view.
        /// </summary>
        public readonly List<Measure> measureList;
        public const int MaxMeasures = 20;
        public int Measures => measureList.Count;
        public LimitGroup LimitGroupTorque { get; private set; }
        public LimitGroup LimitGroupAngle { get; private set; }
        public TextBlock PopupTextBlock { get; set; }
        private SolidColorBrush baseCanvasBrush = System.Windows.Media.Brushes.Transparent;
        private SolidColorBrush innerCanvasBrush = System.Windows.Media.Brushes.Transparent;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="baseCanvas">Verwendeter Canvas (gesamte Fläche)</param>
        /// <param name="listView">ListView für die Controls der eingeblendeten Kurvenbereiche</param>
        public DiagramBase(Canvas baseCanvas, System.Windows.Controls.ListView listView)
        {
            this.baseCanvas = baseCanvas;
            
            // Grösse wird erst NACH LoadApp berechnet!
            var baseCanvasSize = new Size(100, 100);
            // A provisional 100x100 layout gives the canvas a non-zero ActualWidth/ActualHeight,
            // so innerCanvas can be sized before the real layout happens.
            baseCanvas.Measure(baseCanvasSize);
            baseCanvas.Arrange(new Rect(baseCanvasSize));

            // baseCanvas zeichnen
            baseCanvas.Background = baseCanvasBrush;
            Panel.SetZIndex(baseCanvas, zIndexBaseCanvas);

            // innerCanvas erzeugen
            innerCanvas = new Canvas();
            innerCanvas.ClipToBounds = true;
            // Any later size change of the inner area redraws measures, limits and grid through
            // InnerCanvasSizeChanged.
            innerCanvas.SizeChanged += InnerCanvasSizeChanged;
            innerCanvas.Width = baseCanvas.ActualWidth;
            innerCanvas.Height = baseCanvas.ActualHeight;

            // innerCanvas Grösse anpassen
            var innerCanvasSize = new Size(baseCanvas.ActualWidth, baseCanvas.ActualHeight);
            innerCanvas.Measure(innerCanvasSize);
            innerCanvas.Arrange(new Rect(innerCanvasSize));

            // Abbildungsfenster initialisieren
            this.controlListView = listView;
            // Time axis default of 10 s, used by GetMaxSeconds when no curve maxima are taken.
            SelectedSeconds = 10;

            // Grid initialisieren
            this.grid = new Grid(this);

            // Achsen initialisieren
            var padding = new Thickness(axesOffsetLeft, axesOffsetTop, axesOffsetRight, axesOffsetBottom);
            // Axes draw on the base canvas, not the clipped inner one, so tick labels can live in
            // the padding.
            axes = new Axes(baseCanvas, padding);

            // LimitGroup initialisieren
            LimitGroupTorque = new LimitGroup(this, LimitGroup.LimitGroupType.Torque);
            LimitGroupAngle = new LimitGroup(this, LimitGroup.LimitGroupType.Angle);

            // Messungsliste anlegen
            measureList = new List<Measure>();

            // Punkteinfo initialisieren
            PopupTextBlock = new TextBlock();
            PopupTextBlock.Background = System.Windows.Media.Brushes.White;
            PopupTextBlock.Margin = new Thickness(4);
            Panel.SetZIndex(PopupTextBlock, zIndexPopup);
            PopupTextBlock.Visibility = Visibility.Hidden;
            // The popup stays a permanent child of innerCanvas and is only shown or hidden; grid
            // and measure redraws remove only their own shapes.
            innerCanvas.Children.Add(PopupTextBlock);
        }

        /// <summary>
        /// Unit priority is tightening, then tool, then Nm when neither is set.
        /// </summary>
        public MeasureUnit.GmUnit GetCurrentUnit()
        {
            MeasureUnit.GmUnit unit;
            if (currentTightening != null)
                unit = currentTightening.Unit;
            else
            if (currentTool != null)
                unit = currentTool.Unit;
            else
                unit = MeasureUnit.GmUnit.Nm;
            return unit;
        }

        public string GetCurrentUnitString()
        {
            return MeasureUnit.GetUnitName(GetCurrentUnit());
        }

        readonly static double[] angleStrokeArray = { 4.0, 2.0 };
        /// <summary>
        /// WPF dash lengths scale with the stroke thickness, so dividing by strength keeps the
        /// on-screen pattern about the same; strength 2 gives {2, 1}.
        /// </summary>
        public DoubleCollection GetStrokeDashCollection(double strength = 1.0)
        {
            var temp = new double[angleStrokeArray.Length];
            for (int i = 0; i < temp.Length; i++)
                temp[i] = angleStrokeArray[i] / strength;
            return new DoubleCollection(temp);
        }

        /// <summary>
        /// Eine Kurve ein- bzw. ausschalten
        /// </summary>
        /// <param name="num">Messungsnummer (0..19)</param>
        /// <param name="on">true = ein, false = aus</param>
        public void CurveOnOff(int num, bool on)
        {
            // An Id with no matching measure is ignored silently.
            var measure = measureList.FirstOrDefault(c => c.Id == num);
            if (measure == null)
                return;
            measure.IsVisible = on;
            if (on)
                measure.ReDraw(innerCanvas);
            else
                measure.UnDraw(innerCanvas);
        }

        public void LimitsOnOff(bool on)
        {
            ShowLimits = on;
            LimitGroupTorque.ReDraw(innerCanvas);
            LimitGroupAngle.ReDraw(innerCanvas);
        }

        /// <summary>
        /// Switching on keeps existing curves; switching off leaves at most zero curves and clears
        /// the max-count warning.
        /// </summary>
        public void MultipleOnOff(bool on)
        {
            MultipleMeasures = on;
            if (!on)
            {
                Global.ShowBusyPointer();
                RemoveAllMeasures();
                Global.menuExecution.MaxWarning(false);
                Global.ShowNormalPointer();
            }
        }

        /// <summary>
        /// Gibt die niedrigste freie Id (0..19) zurück
        /// </summary>
        /// <returns>Id</returns>
        public int GetFreeMeasureId()
        {
            // Searches the Ids in use within 0..MaxMeasures-1, so a new measure can fill a gap
            // left by a removed one.
            return Basics.GetLowestFreeId(measureList.Select(x => x.Id), 0, MaxMeasures-1);
        }

        /// <summary>
        /// Kurve nach Id sortiert zur Liste der Messungen hinzufügen.
        /// </summary>
        /// <param name="measure">hinzuzufügende Kurve</param>
        /// <returns>true = Erfolgreich angehängt, false = Bedienelement konnte nicht erzeugt werden</returns>
        public bool AddMeasure(Measure measure)
        {
            // Wenn keine Mehrfachmessung zulässig ist, dann nur eine Kurve beibehalten
            if (MultipleMeasures == false)
            {
                // Alte wegputzen
                Global.graphicsBase.RemoveAllMeasures();
                // In single-measure mode the previous curves are gone before the new panel is
                // built, even if CreatePanel then fails.
                Global.menuExecution.MaxWarning(false);
            }
            measure.ControlPanel = new MeasureControl(this, controlListView);
            // On failure, nothing is added to the list or list view.
            if (!measure.ControlPanel.CreatePanel(measure))
                return false;
            // Finds the first measure with a larger Id; with Ids 0, 2, 5 and a new 3, that is Id 5
            // at index 2, so both lists insert at 2. An equal Id lands after the existing one.
            var nextMeasure = measureList.FirstOrDefault(c => c.Id > measure.Id);
            if (nextMeasure == null)
            {
                // No larger Id exists, so the measure goes to the end of both lists.
                controlListView.Items.Add(measure.ControlPanel.stackPanel);
                measureList.Add(measure);
                MeasureListChanged?.Invoke();
            }
            else
            {
                var index = measureList.IndexOf(nextMeasure);
                // The list view is changed with the same index as measureList so the two stay
                // parallel.
                controlListView.Items.Insert(index, measure.ControlPanel.stackPanel);
                measureList.Insert(index, measure);
                MeasureListChanged?.Invoke();
            }
            // Neue Kurve anzeigen lassen
            Global.menuExecution.CurveControlElements_ListView.ScrollIntoView(measure.ControlPanel.stackPanel);
            // Rescales the axes so auto-scale includes the new curve, then redraws.
            UpdateAll();
            return true;
        }

        public void RemoveAllMeasures()
        {
            // Always removes the head; each removal raises MeasureListChanged and runs UpdateAll,
            // so n measures cause n rescales.
            while( measureList.Count > 0)
            {
                RemoveMeasure(measureList[0]);
            }
        }

        /// <summary>
        /// Kurve aus der Liste entfernen und ausblenden
        /// </summary>
        /// <param name="num">Kurvennummer</param>
        public void RemoveMeasure(int num)
        {
            var measure = measureList.FirstOrDefault(c => c.Id == num);
            if (measure == null)
                return;
            RemoveMeasure(measure);
        }

        private void RemoveMeasure(Measure measure)
        {
            // Detaches the panel and its info box, removes the curve shapes from the canvas, then
            // drops the measure from the list before notifying and rescaling without it.
            controlListView.Items.Remove(measure.ControlPanel.stackPanel);
            measure.ControlPanel.CloseInfoBox();
            measure.UnDraw(innerCanvas);
            measureList.Remove(measure);

            MeasureListChanged?.Invoke();
            UpdateAll();
        }

        /// <summary>
        /// Plot rectangle inside the axes: left edge one pixel right of the Y axis, top at the top
        /// padding, bottom at the X axis. For a base width of 800, the width is 800 - 64 - 14 - 3 =
        /// 719.
        /// </summary>
        public Rect GetInnerArea()
        {
            return new Rect
            {
                X = axes.YAxis.RightMost + 1,
                Y = axesOffsetTop,
                Width = baseCanvas.ActualWidth - axesOffsetLeft - axesOffsetRight - 2 - 1,
                Height = axes.XAxis.TopMost - axesOffsetTop,
            };
        }

        public void RedrawAll()
        {
            // Null makes BaseCanvasSizeChanged use baseCanvas; the inner handler is called
            // directly because its size may not change and so would not fire.
            BaseCanvasSizeChanged(null);
            InnerCanvasSizeChanged(null, null);
        }

        /// <summary>
        /// Abbildungsfläche wurde Grössenmässig verändert, alles neu zeichnen
        /// </summary>
        /// <param name="sender">innerCanvas</param>
        /// <param name="e">Grösse</param>
        public void InnerCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Order: curves first, then limits, then grid; the z-indexes, not this order, decide
            // which is drawn on top.
            ReDrawMeasures();
            ReDrawLimits();
            ReDrawGrid();
        }

        /// <summary>
        /// BaseCanvas wurde neu grössenmässig anpassen
        /// </summary>
        /// <param name="canvas"></param>
        public void BaseCanvasSizeChanged(System.Windows.Controls.Canvas canvas)
        {
            // A null canvas means the owned baseCanvas, as RedrawAll passes.
            if (canvas == null)
                canvas = baseCanvas;

            // Before layout the size is zero and nothing is repositioned.
            if (canvas != null && canvas.ActualWidth != 0 && canvas.ActualHeight != 0)
            {
                // Achsen Grösse anpassen
                axes.Redraw();

                // abzubildender Innenbereich
                Rect innerArea = GetInnerArea();

                // Removing first keeps innerCanvas from being added twice; on the first call it is
                // not yet a child and the remove does nothing.
                if (innerCanvas != null)
                    baseCanvas.Children.Remove(innerCanvas);

                innerCanvas.Width = innerArea.Width;
                innerCanvas.Height = innerArea.Height;
                Canvas.SetLeft(innerCanvas, innerArea.X);
                Canvas.SetTop(innerCanvas, innerArea.Y);
                Panel.SetZIndex(innerCanvas, zIndexCurveCanvas);
                innerCanvas.Background = innerCanvasBrush;
                baseCanvas.Children.Add(innerCanvas);
            }
        }

        /// <summary>
        /// Kurve neu zeichnen
        /// </summary>
        private void ReDrawMeasures()
        {
            foreach (var measure in measureList)
            {
                // Hidden measures keep their data but are not drawn.
                if (measure.IsVisible)
                    measure.ReDraw(innerCanvas);
            }
        }

        /// <summary>
        /// Limits neu zeichnen
        /// </summary>
        private void ReDrawLimits()
        {
            LimitGroupTorque.ReDraw(innerCanvas);
            LimitGroupAngle.ReDraw(innerCanvas);
        }

        // Grid neu zeichnen
        private void ReDrawGrid()
        {
            // Grid lines sit at the current tick positions, so axes must be redrawn before this
            // for the grid to match.
            grid.ReDraw(innerCanvas, axes.XAxis.Positions, axes.YAxis.Positions);
        }

        public void GridOnOff(bool on)
        {
            ShowGrid = on;
            // Switching on draws at once; drawing also checks the ShowGrid flag, so later redraws
            // respect the switch.
            if (ShowGrid)
                ReDrawGrid();
            else
                grid.UnDraw(innerCanvas);
        }

        public void AutoScaleOnOff(AutoScaleMode mode)
        {
            AutoScale = mode;
            UpdateAll();
        }

        private double GetMaxSeconds(AutoScaleMode mode)
        {
            // Off mode, an empty list, or Visible with no visible curve all fall back to
            // SelectedSeconds.
            double seconds = SelectedSeconds;
            if (measureList.Count > 0)
            {
                if (mode == AutoScaleMode.All)
                    seconds = measureList.Max(m => m.MaxTime);
                else if (mode == AutoScaleMode.Visible && measureList.Any(m => m.IsVisible))
                    seconds = measureList.Where(m => m.IsVisible == true).Max(m => m.MaxTime);
            }
            // Rounds up to the next tenth: 2.71 s becomes 2.8 s.
            seconds = System.Math.Ceiling(seconds * 10) / 10;
            return seconds;
        }

        private double GetMaxTorque(AutoScaleMode mode)
        {
            double maxTorque = 0;
            // All mode with curves present takes the largest MaxTorque over every measure.
            if ((mode == AutoScaleMode.All) && 
                (measureList.Count > 0))
            {
                // Alle Kurven sind auto-skaliert
                maxTorque = measureList.Max(m => m.MaxTorque);
            }
            else
            if ((mode == AutoScaleMode.Visible) && 
                measureList.Any(m => m.IsVisible))
            {
                // Alle sichtbaren Kurven sind auto-skaliert
                maxTorque = measureList.Where(m => m.IsVisible == true).Max(m => m.MaxTorque);
            }
            else
            {
                // Auswahl ist AutoScaleMode.Off; nehme Drehmoment-Limit
                double minLimit, targetLimit, lowLimit;
                MeasureUnit.GmUnit unit;
                // Off mode, an empty list, or Visible with nothing visible use the torque max
                // limit: tightening TorqueMax, else tool MaxRange, else 100.
                GetLimitsTorque(out minLimit, out targetLimit, out maxTorque, out lowLimit, out unit);
            }
            // Rounds up to a tenth; UpdateAll then adds 10% headroom, so 25 becomes 27.5.
            maxTorque = System.Math.Ceiling(maxTorque * 10) / 10;
            return maxTorque;
        }

        private double GetMaxAngle(AutoScaleMode mode)
        {
            double angle = 0;
            if ((mode == AutoScaleMode.All) &&
                (measureList.Count > 0))
            {
                // Alle Kurven sind auto-skaliert
                angle = measureList.Max(m => m.MaxAngle);
            }
            else
                if ((mode == AutoScaleMode.Visible) &&
                    measureList.Any(m => m.IsVisible))
            {
                // Alle sichtbaren Kurven sind auto-skaliert
                angle = measureList.Where(m => m.IsVisible == true).Max(m => m.MaxAngle);
            }
            else
            {
                // Auswahl ist AutoScaleMode.Off; nehme Winkel-Limit
                double minLimit, targetLimit, lowLimit;
                MeasureUnit.GmUnit unit;
                // Fallback to the angle max limit: tightening AngleMax, else 360 degrees.
                GetLimitsAngle(out minLimit, out targetLimit, out angle, out lowLimit, out unit);
            }
            // Rounds up to a tenth; 359.93 becomes 360.0.
            angle = System.Math.Ceiling(angle * 10) / 10;
            return angle;
        }

        /// <summary>
        /// Werkzeug-Einstellung bzw. Verschraubungs-Einstellung oder keine der Beiden auswählen 
        /// für die Grenzmarkierungen im Kurvenbereich
        /// </summary>
        /// <param name="minLimit">min-Limit</param>
        /// <param name="targetLimit">Soll-Limit</param>
        /// <param name="maxLimit">max-Limit</param>
        /// <param name="lowLimit">Low-Limit</param>
        /// <param name="unit">Einheit</param>
        public void GetLimitsTorque(out double minLimit, out double targetLimit, out double maxLimit, out double lowLimit, out MeasureUnit.GmUnit unit)
        {
            // Default ist ohne Limit
            minLimit = -1;
            // A value of -1 marks a limit as not set; the max defaults to 100 so the axis still
            // has a range.
            targetLimit = -1;
            maxLimit = 100;
            lowLimit = -1;
            unit = MeasureUnit.GmUnit.Nm;
            var btool = CurrentTool;
            var tightening = CurrentTightening;
            if (btool != null)
            {
                // With a tool only, min and low are a tenth of the range; MaxRange 50 gives min
                // 5.0, max 50, low 5.0.
                minLimit = System.Math.Round(btool.MaxRange / 10.0, 1);
                maxLimit = btool.MaxRange;
                lowLimit = minLimit;
                unit = btool.Unit;
            }
            // A tightening overrides the tool's min, target, max and unit, but lowLimit keeps the
            // tool-derived value.
            if (tightening != null)
            {
                // A zero min becomes 90% of target, a zero target becomes the midpoint of min and
                // max, and a zero max becomes 110% of target; for min 0, target 20, max 0 this
                // gives 18, 20, 22.
                minLimit = (tightening.TorqueMin == 0) ? tightening.TorqueTarget * 0.9 : tightening.TorqueMin;
                targetLimit = (tightening.TorqueTarget == 0) ? (tightening.TorqueMin + tightening.TorqueMax) / 2 : tightening.TorqueTarget;
                maxLimit = (tightening.TorqueMax == 0) ? tightening.TorqueTarget * 1.1 : tightening.TorqueMax;
                unit = tightening.Unit;
            }
        }

        public void GetLimitsAngle(out double minLimit, out double targetLimit, out double maxLimit, out double lowLimit, out MeasureUnit.GmUnit unit)
        {
            // Default ist ohne Limit
            minLimit = -1;
            // Angle limits do not depend on the tool; without a tightening only the 360-degree max
            // is set.
            targetLimit = -1;
            maxLimit = 360;
            lowLimit = -1;
            unit = MeasureUnit.GmUnit.Degree;
            var tightening = CurrentTightening;
            if (tightening != null)
            {
                // Same zero fallbacks as for torque: min 90% of target, target midpoint, max 110%
                // of target. The unit stays Degree.
                minLimit = (tightening.AngleMin == 0) ? tightening.AngleTarget * 0.9 : tightening.AngleMin;
                targetLimit = (tightening.AngleTarget == 0) ? (tightening.AngleMin + tightening.AngleMax) / 2 : tightening.AngleTarget;
                maxLimit = (tightening.AngleMax == 0) ? tightening.AngleTarget * 1.1 : tightening.AngleMax;
            }
        }

        public void DotsOnOff(bool on)
        {
            ShowDots = on;
            // Only sets the flag on each measure; the dots change on screen with the next redraw.
            foreach (var measure in measureList)
            {
                measure.ShowDots = on;
            }
        }

        /// <summary>
        /// Test-Kurven zeichnen 
        /// </summary>
        public void CurveTest()
        {
            AddDummyCurves();
        }

        /// <summary>
        /// Dummy-Kurven hintereinander zeichnen, als Demo
        /// </summary>
        private void AddDummyCurves()
        {
            // Three demo curves over separate time spans (0–2.7 s, 5–7.7 s, 8–8.7 s); the second
            // one passes a third value per point.
            var measure = new Measure(this);

            measure.AddPoint(0.0, 0);
            measure.AddPoint(1.0, 10);
            measure.AddPoint(1.2, 18);
            measure.AddPoint(1.5, 20);
            measure.AddPoint(1.8, 25);
            measure.AddPoint(2.5, 12);
            measure.AddPoint(2.7, 3);
            // Without MultipleMeasures, each AddMeasure clears the previous curves, so only the
            // last demo curve stays.
            AddMeasure(measure);
            
            measure = new Measure(this);
            measure.AddPoint(5.0, 0, 10);
            measure.AddPoint(6.0, 15, 20);
            measure.AddPoint(6.2, 20, 40);
            measure.AddPoint(6.5, 28, 50);
            measure.AddPoint(6.8, 35, 55);
            measure.AddPoint(7.5, 17, 58);
            measure.AddPoint(7.7, 5, 60);
            AddMeasure(measure);

            measure = new Measure(this);
            measure.AddPoint(8.0, 0);
            measure.AddPoint(8.2, 15);
            measure.AddPoint(8.5, 20);
            measure.AddPoint(8.7, 5);
            AddMeasure(measure);
        }

        public void UpdateAll(double? maxY = null)
        {
            // Default limit directions
            LimitGroupTorque.Direction = LimitGroup.LineDirection.Horizontal;
            LimitGroupTorque.IsSecond = false;
            LimitGroupAngle.Direction = LimitGroup.LineDirection.Horizontal;
            LimitGroupAngle.IsSecond = false;
            axes.YAxis2.IsVisible = false;

            // Limits ermitteln
            double maxTorque = GetMaxTorque(AutoScale) * 1.1;
            double maxAngle = GetMaxAngle(AutoScale) * 1.1;

            switch (SelectedVariant)
            {
                case MenuExecution.DiagramVariant.TorqueSecond:
                    axes.XAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Time");
                    axes.XAxis.Unit = MeasureUnit.GmUnit.Second;
                    axes.XAxis.ValueEnd = GetMaxSeconds(AutoScale);
                    axes.YAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Torque");
                    axes.YAxis.Unit = GetCurrentUnit();
                    axes.YAxis.ValueEnd = maxTorque;
                    LimitGroupTorque.Update();
                    // Torque on the Y axis: angle limits are cleared so no angle lines are drawn
                    // on a torque scale.
                    LimitGroupAngle.ClearLimitValues();
                    break;
                case MenuExecution.DiagramVariant.AngleSecond:
                    axes.XAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Time");
                    axes.XAxis.Unit = MeasureUnit.GmUnit.Second;
                    axes.XAxis.ValueEnd = GetMaxSeconds(AutoScale);
                    axes.YAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Angle");
                    axes.YAxis.Unit = MeasureUnit.GmUnit.Degree;
                    axes.YAxis.ValueEnd = maxAngle;
                    // The torque limits stay hidden, but their values still give the start and
                    // end of a tightening (StartLimit, EndLimit) for the current tool.
                    LimitGroupTorque.Update();
                    LimitGroupTorque.ClearLimitValues();
                    LimitGroupAngle.Update();
                    break;
                case MenuExecution.DiagramVariant.TorqueAngleSecond:
                    axes.XAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Time");
                    axes.XAxis.Unit = MeasureUnit.GmUnit.Second;
                    axes.XAxis.ValueEnd = GetMaxSeconds(AutoScale);
                    axes.YAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Torque");
                    axes.YAxis.Unit = GetCurrentUnit();
                    axes.YAxis.ValueEnd = maxTorque;
                    axes.YAxis2.Name = Global.GetLoc("Execution_Diagram_Axis_Angle");
                    axes.YAxis2.Unit = MeasureUnit.GmUnit.Degree;
                    axes.YAxis2.ValueEnd = maxAngle;
                    axes.YAxis2.IsVisible = true;
                    LimitGroupTorque.Update();
                    // The angle limits are tied to the second Y axis (angle) rather than the
                    // torque axis.
                    LimitGroupAngle.IsSecond = true;
                    LimitGroupAngle.Update();
                    break;
                case MenuExecution.DiagramVariant.TorqueAngle:
                    axes.XAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Angle");
                    axes.XAxis.Unit = MeasureUnit.GmUnit.Degree;
                    axes.XAxis.ValueEnd = maxAngle;
                    axes.YAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Torque");
                    axes.YAxis.Unit = GetCurrentUnit();
                    axes.YAxis.ValueEnd = maxTorque;
                    LimitGroupTorque.Update();
                    LimitGroupAngle.Update();
                    // Angle is on the X axis here, so angle limits become vertical lines. This is
                    // set after Update and before the redraw at the end.
                    LimitGroupAngle.Direction = LimitGroup.LineDirection.Vertical;
                    break;
                case MenuExecution.DiagramVariant.AngleTorque:
                    axes.XAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Torque");
                    axes.XAxis.Unit = GetCurrentUnit();
                    axes.XAxis.ValueEnd = maxTorque;
                    axes.YAxis.Name = Global.GetLoc("Execution_Diagram_Axis_Angle");
                    axes.YAxis.Unit = MeasureUnit.GmUnit.Degree;
                    axes.YAxis.ValueEnd = maxAngle;
                    LimitGroupTorque.Update();
                    LimitGroupAngle.Update();
                    // Torque is on the X axis, so torque limits are drawn as vertical lines.
                    LimitGroupTorque.Direction = LimitGroup.LineDirection.Vertical;
                    break;
            }
            // Redraws only after all axis values and limits are set, so curves, limits and grid
            // use the new scale.
            RedrawAll();
        }

        /// <summary>
        /// Wertezuordnung der X-Werte und Y-Werte je nach gewählter Darstellungsvariante
        /// </summary>
        /// <param name="point">darzustellender Punkt</param>
        /// <param name="x">darzustellender x-Wert aus point</param>
        /// <param name="y">darzustellender y-Wert aus point</param>
        public void GetXY(MeasurePoint point, out double x, out double y, out string yUnit, bool isSecond)
        {
            // Maps a point to screen axes for the selected variant; isSecond matters only for
            // TorqueAngleSecond, where it picks angle on the second Y axis.
            switch (SelectedVariant)
            {
                case MenuExecution.DiagramVariant.TorqueSecond:
                    x = point.Time;
                    y = point.Torque;
                    yUnit = axes.YAxis.UnitString;
                    break;
                case MenuExecution.DiagramVariant.AngleSecond:
                    x = point.Time;
                    y = point.Angle;
                    yUnit = axes.YAxis.UnitString;
                    break;
                case MenuExecution.DiagramVariant.TorqueAngleSecond:
                    x = point.Time;
                    y = isSecond ? point.Angle : point.Torque; 
                    yUnit = isSecond ? axes.YAxis2.UnitString : axes.YAxis.UnitString;
                    break;
                case MenuExecution.DiagramVariant.TorqueAngle:
                    x = point.Angle;
                    y = point.Torque;
                    yUnit = axes.YAxis.UnitString;
                    break;
                case MenuExecution.DiagramVariant.AngleTorque:
                    x = point.Torque;
                    y = point.Angle;
                    yUnit = axes.YAxis.UnitString;
                    break;
                // Any other variant is handled like AngleTorque.
                default:
                    x = point.Torque;
                    y = point.Angle;
                    yUnit = axes.YAxis.UnitString;
                    break;
            }
        }

        public Axis GetTimeAxis()
        {
            // Only the three time-based variants have a time axis; callers must handle null for
            // TorqueAngle, AngleTorque and any other value.
            switch (SelectedVariant)
            {
                case MenuExecution.DiagramVariant.TorqueSecond:
                    return axes.XAxis;
                case MenuExecution.DiagramVariant.AngleSecond:
                    return axes.XAxis;
                case MenuExecution.DiagramVariant.TorqueAngleSecond:
                    return axes.XAxis;
                case MenuExecution.DiagramVariant.TorqueAngle:
                    return null;
                case MenuExecution.DiagramVariant.AngleTorque:
                    return null;
                default:
                    return null;
            }
        }

        public void AllCurvesOnOff(bool? on)
        {
        }
    }
}
