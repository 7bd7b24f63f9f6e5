/*
 * Draws limit markers (max, target, min, low) on the diagram's inner canvas and shows a hover
 * popup for each one. A LimitGroup owns one Limit per LimitType, indexed by the enum value. Update
 * fills their positions from the diagram's torque or angle limits, and ClearLimitValues resets
 * them to -1. The group's ReDraw then redraws or removes each Limit depending on the diagram's
 * ShowLimits flag. Each Limit removes its previous shape before drawing a new line or filled
 * rectangle, so a position set after a draw only appears on the next ReDraw.
 */
using SolteLor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster.Diagram
{
    /// <summary>
    /// One limit marker that converts its Position from axis units to canvas pixels and holds at
    /// most one shape at a time: a line, or a rectangle when DrawToBottom is set.
    /// </summary>
    public class Limit
    {
        public SolidColorBrush LimitBrush { get; set; }
        public double Position { get; set; }
        public bool CenterLine { get; set; }
        public bool DrawToBottom { get; set; }

        private readonly DiagramBase graphicsBase;
        private Rectangle limitRectangle;
        private Line limitLine;
        private readonly LimitGroup limitGroup;

        private readonly LimitGroup.LimitType limitType;

        /// <summary>
        /// Stroke thickness in pixels; it is also used to shift a centred line by half its width
        /// and to lift the hover popup above the cursor.
        /// </summary>
        public double LineStrength = 4;

        public Limit(DiagramBase graphicsBase, LimitGroup limitGroup, LimitGroup.LimitType limitType)
        {
            this.graphicsBase = graphicsBase;
            this.limitGroup = limitGroup;
            this.limitType = limitType;

            LimitBrush = Brushes.LightBlue;
            // -1 marks an unset limit, and ReDraw draws nothing unless Position is greater than
            // zero.
            Position = -1;
            LineStrength = 4;
            CenterLine = true;
            DrawToBottom = false;
        }

        /// <summary>
        /// True only for angle limits while the diagram shows the TorqueAngleSecond variant; such
        /// limits are scaled by YAxis2 and drawn dashed.
        /// </summary>
        private bool IsSecondAxis
        {
            get { return limitGroup.limitGroupType == LimitGroup.LimitGroupType.Angle && graphicsBase.SelectedVariant == MenuExecution.DiagramVariant.TorqueAngleSecond; }
        }

        public void ReDraw(Canvas innerCanvas)
        {
            // A non-finite canvas height would give an unusable y coordinate, so the method
            // returns before touching the current shape.
            if (Double.IsNaN(innerCanvas.ActualHeight)) return;
            if (Double.IsPositiveInfinity(innerCanvas.ActualHeight)) return;
            if (Double.IsNegativeInfinity(innerCanvas.ActualHeight)) return;

            // Removing the old shape first keeps repeated calls from stacking shapes, and a hidden
            // or unset limit ends up with nothing drawn.
            UnDraw(innerCanvas);

            if (graphicsBase == null || !graphicsBase.ShowLimits || innerCanvas == null) return;

            // Written as !(Position > 0) so that NaN is rejected along with zero and the unset
            // value -1.
            if (!(Position > 0)) return;

            try
            {
                // Both coordinates scale Position by pixels per value (MarkerDistance /
                // ValueIncrement), and y is flipped because canvas y grows downward. For example,
                // Position 100, MarkerDistance 50, ValueIncrement 25 and height 400 give x = 201
                // and y = 400 - 200 + 1 = 201. Only the coordinate that matches Direction is used.
                double x = Position * graphicsBase.axes.XAxis.MarkerDistance / graphicsBase.axes.XAxis.ValueIncrement + 1;
                // Only the y scale depends on IsSecondAxis; x always uses XAxis.
                int markerDistance = IsSecondAxis ? graphicsBase.axes.YAxis2.MarkerDistance : graphicsBase.axes.YAxis.MarkerDistance;
                double valueIncrement = IsSecondAxis ? graphicsBase.axes.YAxis2.ValueIncrement : graphicsBase.axes.YAxis.ValueIncrement;
                double y = innerCanvas.ActualHeight - Position * markerDistance / valueIncrement + 1;

                // DrawToBottom fills the area below a horizontal limit, or left of a vertical one,
                // instead of drawing a line.
                if (DrawToBottom)
                {
                    limitRectangle = new Rectangle();
                    limitRectangle.Fill = LimitBrush;

                    if (limitGroup.Direction == LimitGroup.LineDirection.Horizontal)
                    {
                        limitRectangle.Width = innerCanvas.Width;
                        // The band runs from the limit down to the bottom of the canvas.
                        limitRectangle.Height = innerCanvas.ActualHeight - y;
                        Canvas.SetLeft(limitRectangle, 0);
                        Canvas.SetTop(limitRectangle, y);
                    }
                    else
                    {
                        // The vertical band spans from the left edge to the limit's x.
                        limitRectangle.Width = x;
                        limitRectangle.Height = innerCanvas.ActualHeight;
                        Canvas.SetLeft(limitRectangle, 0);
                        Canvas.SetTop(limitRectangle, 0);
                    }

                    Panel.SetZIndex(limitRectangle, DiagramBase.zIndexLimit);
                    innerCanvas.Children.Add(limitRectangle);

                    // Hovering the shape shows the popup; lines and rectangles share the same
                    // handlers.
                    limitRectangle.MouseEnter += E_MouseEnter;
                    limitRectangle.MouseLeave += E_MouseLeave;
                }
                else
                {
                    // The line starts at its own origin and is placed with Canvas.SetLeft and
                    // SetTop, so only the far end point changes with direction.
                    limitLine = new Line();
                    limitLine.X1 = 0;
                    limitLine.Y1 = 0;
                    limitLine.Stroke = LimitBrush;
                    limitLine.StrokeThickness = LineStrength;

                    if (IsSecondAxis)
                        limitLine.StrokeDashArray = Global.graphicsBase.GetStrokeDashCollection(LineStrength);

                    if (limitGroup.Direction == LimitGroup.LineDirection.Horizontal)
                    {
                        // Moving up by half the stroke centres the line on the value; with
                        // LineStrength 4 the top moves up 2 pixels.
                        if (CenterLine) y -= LineStrength / 2;
                        limitLine.X2 = innerCanvas.Width;
                        limitLine.Y2 = 0;
                        Canvas.SetLeft(limitLine, 0);
                        Canvas.SetTop(limitLine, y + 2);
                    }
                    else
                    {
                        // Same half-stroke centring, applied horizontally for a vertical line.
                        if (CenterLine) x -= LineStrength / 2;
                        limitLine.X2 = 0;
                        limitLine.Y2 = innerCanvas.Height;
                        Canvas.SetLeft(limitLine, x);
                        Canvas.SetTop(limitLine, 0);
                    }

                    Panel.SetZIndex(limitLine, DiagramBase.zIndexLimit);
                    innerCanvas.Children.Add(limitLine);

                    limitLine.MouseEnter += E_MouseEnter;
                    limitLine.MouseLeave += E_MouseLeave;
                }
            }
            catch (Exception)
            {
            }
        }

        private void E_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseOverLimit(sender, false);
        }

        private void E_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverLimit(sender, true);
        }

        /// <summary>
        /// Hides the shared popup on leave. On enter it fills the popup with the group type, limit
        /// type, position and unit, tints it from the limit brush and places it near the cursor.
        /// </summary>
        private void MouseOverLimit(object sender, bool isOver)
        {
            if (!isOver)
            {
                graphicsBase.PopupTextBlock.Visibility = Visibility.Hidden;
                return;
            }

            TextBlock popup = graphicsBase.PopupTextBlock;
            popup.Foreground = Brushes.Black;
            // The background is built from the limit colour made fully opaque, together with the
            // brush's original opacity.
            popup.Background = Misc.SaturationBrush(new SolidColorBrush(LimitBrush.Color) { Opacity = 1 }, LimitBrush.Opacity);
            popup.Padding = new Thickness(2, 0, 2, 0);

            popup.Text = $"{limitGroup.LimitGroupTypeString} {LimitTypeString} {Position}{limitGroup.UnitString}";

            FormattedText sizePopupString = Misc.MeasureStringExt(popup, null);

            Point cursorPosition = Mouse.GetPosition(graphicsBase.innerCanvas);

            // Centres the popup on the cursor and clamps it inside the canvas, keeping 6 pixels
            // clear of the right edge. For example, cursor x 20 and text width 60 give -10, which
            // is clamped to 0.
            double xPopup = cursorPosition.X - (sizePopupString.Width / 2);
            if (xPopup < 0) xPopup = 0;
            if (xPopup + sizePopupString.Width > graphicsBase.innerCanvas.ActualWidth - 6) xPopup = graphicsBase.innerCanvas.ActualWidth - sizePopupString.Width - 6;

            // The popup prefers a spot above the cursor, clear of the line thickness. If that
            // would cross the top edge, it moves below the cursor by the system cursor height.
            double yPopup = cursorPosition.Y - sizePopupString.Height - LineStrength - 6;
            if (yPopup < 0) yPopup = cursorPosition.Y + SystemParameters.CursorHeight;

            Canvas.SetLeft(popup, xPopup);
            Canvas.SetTop(popup, yPopup);
            popup.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes whichever shape exists and clears its reference, so a second call does nothing.
        /// </summary>
        public void UnDraw(Canvas canvas)
        {
            if (canvas == null) return;

            if (limitRectangle != null)
            {
                canvas.Children.Remove(limitRectangle);
                limitRectangle = null;
            }

            if (limitLine != null)
            {
                canvas.Children.Remove(limitLine);
                limitLine = null;
            }
        }

        public string LimitTypeString
        {
            get
            {
                return limitGroup.GetLimitTypeString(limitType);
            }
        }
    }

    /// <summary>
    /// Holds the four limits of one measured quantity (torque or angle), along with the limit
    /// values and unit last read from the diagram.
    /// </summary>
    public class LimitGroup
    {
        public enum LimitType { Max, Target, Min, Low }

        public enum LimitGroupType { Torque, Angle }

        public enum LineDirection { Horizontal, Vertical }

        /// <summary>
        /// Localised names indexed by the LimitType value, so their order must match the enum.
        /// </summary>
        private readonly string[] limitTypes =
        {
            Global.GetLoc("Execution_Diagram_Limit_Max"),
            Global.GetLoc("Execution_Diagram_Limit_Target"),
            Global.GetLoc("Execution_Diagram_Limit_Min"),
            Global.GetLoc("Execution_Diagram_Limit_Low")
        };

        private DiagramBase graphicsBase;
        private List<Limit> limitList;

        public LimitGroupType limitGroupType;

        public double MaxLimit { get; private set; }
        public double TargetLimit { get; private set; }
        public double MinLimit { get; private set; }
        public double LowLimit { get; private set; }
        public MeasureUnit.GmUnit Unit { get; private set; }
        public string UnitString
        {
            get
            {
                return MeasureUnit.GetUnitName(Unit);
            }
        }

        public LimitGroup(DiagramBase graphicsBase, LimitGroupType limitGroupType)
        {
            this.graphicsBase = graphicsBase;
            this.limitGroupType = limitGroupType;
            CreateLimits();
        }

        public string GetLimitTypeString(LimitType type)
        {
            return limitTypes[(int)type];
        }

        /// <summary>
        /// Creates one Limit per LimitType so that limitList[(int)type] is that type's limit. The
        /// positions and brushes set below are initial values, and Update or ClearLimitValues
        /// overwrite the positions. Only Low is drawn as a filled area, without centring.
        /// </summary>
        private void CreateLimits()
        {
            int limits = Enum.GetValues(typeof(LimitType)).Length;
            limitList = new List<Limit>(limits);

            for (int i = 0; i < limits; i++)
                limitList.Add(new Limit(graphicsBase, this, (LimitType)i));

            Limit limit;
            limit = limitList[(int)LimitType.Max];
            limit.Position = 100;
            limit.LimitBrush = Misc.TransparentBrush(Brushes.Red, 0.2);

            limit = limitList[(int)LimitType.Target];
            limit.Position = 120;
            limit.LimitBrush = Misc.TransparentBrush(Brushes.Green, 0.2);

            limit = limitList[(int)LimitType.Min];
            limit.Position = 140;
            limit.LimitBrush = Misc.TransparentBrush(Brushes.Blue, 0.2);

            limit = limitList[(int)LimitType.Low];
            limit.Position = 160;
            limit.DrawToBottom = true;
            limit.CenterLine = false;
            limit.LimitBrush = Misc.TransparentBrush(Brushes.Gray, 0.1);
        }

        public void ReDraw(Canvas innerCanvas)
        {
            // When ShowLimits is off, each limit is removed instead of redrawn.
            foreach (Limit limit in limitList)
                if (graphicsBase.ShowLimits) limit.ReDraw(innerCanvas);
                else limit.UnDraw(innerCanvas);
        }

        /// <summary>
        /// Reads the current limits through the torque or angle getter, depending on the group
        /// type, stores them and copies them into the limits' positions. A ReDraw is still needed
        /// to show them.
        /// </summary>
        public void Update()
        {
            double min, target, max, low;
            MeasureUnit.GmUnit unit;

            if (limitGroupType == LimitGroupType.Torque)
                graphicsBase.GetLimitsTorque(out min, out target, out max, out low, out unit);
            else
                graphicsBase.GetLimitsAngle(out min, out target, out max, out low, out unit);

            MinLimit = min;
            TargetLimit = target;
            MaxLimit = max;
            LowLimit = low;
            Unit = unit;

            SetLimitValues(MinLimit, TargetLimit, MaxLimit, LowLimit);
        }

        /// <summary>
        /// -1 makes every limit fail the Position &gt; 0 check in Limit.ReDraw, so none is drawn.
        /// </summary>
        public void ClearLimitValues()
        {
            SetLimitValues(-1, -1, -1, -1);
        }

        private void SetLimitValues(double min, double target, double max, double low)
        {
            // Guards the fixed per-type indexes used below.
            if (limitList.Count < 4) return;

            limitList[(int)LimitType.Max].Position = max;
            limitList[(int)LimitType.Target].Position = target;
            limitList[(int)LimitType.Min].Position = min;
            limitList[(int)LimitType.Low].Position = low;
        }

        /// <summary>
        /// Half the low limit, or 1.0 when no low limit is set (negative); for example, LowLimit 40
        /// gives 20.
        /// </summary>
        public double StartLimit
        {
            get
            {
                return LowLimit < 0 ? 1.0 : LowLimit * 0.5;
            }
        }

        /// <summary>
        /// A fifth of the low limit, or 0.75 when unset; for example, LowLimit 40 gives 8.
        /// </summary>
        public double EndLimit
        {
            get
            {
                return LowLimit < 0 ? 0.75 : LowLimit * 0.2;
            }
        }

        public bool IsSecond { get; set; }

        public LineDirection Direction { get; set; }

        public string LimitGroupTypeString => limitGroupType == LimitGroupType.Torque ? Global.GetLoc("Execution_Diagram_Limit_Torque") : Global.GetLoc("Execution_Diagram_Limit_Angle");
    }
}
