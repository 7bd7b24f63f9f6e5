/*
 * Draws grid lines as 2-pixel Gainsboro rectangles across the full inner canvas, one vertical line
 * per X tick position and one horizontal line per Y tick position. Each rectangle is kept in
 * shapeList so UnDraw can remove exactly these shapes and leave other canvas children alone.
 * ReDraw always clears first, so repeated redraws do not stack lines. Drawing happens only while
 * Global.graphicsBase.ShowGrid is true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster.Diagram
{
    /// <summary>
    /// little lines in the curve area, everywhere next to a tick number
    /// </summary>
    public class Grid
    {
        private DiagramBase graphicsBase;
        /// <summary>
        /// Shapes this grid has added to the canvas; the list is emptied when they are removed.
        /// </summary>
        private List<Shape> shapeList;
        public const int gridLineStrength = 2;
        protected SolidColorBrush gridBrush;

        public Grid(DiagramBase graphicsBase)
        {
            this.graphicsBase = graphicsBase;
            shapeList = new List<Shape>();
            gridBrush = Brushes.Gainsboro;
        }

        public void ReDraw(Canvas innerCanvas, List<double> xPositions, List<double> yPositions)
        {
            // Clears old lines first; otherwise each resize or rescale would add another set.
            UnDraw(innerCanvas);
            foreach (double x in xPositions)
                DrawVerticalLine(innerCanvas, x);
            foreach (double y in yPositions)
                DrawHorizontalLine(innerCanvas, y);
        }

        /// <summary>
        /// Senkrechte Linie des Hilfsrasters zeichnen
        /// </summary>
        /// <param name="canvas">Gewünschter Zeichenbereich</param>
        /// <param name="x">x-Wert in dem Zeichenbereich</param>
        private void DrawVerticalLine(Canvas canvas, double x)
        {
            // Reads the flag from the global diagram instance, not from the graphicsBase field.
            if ((Global.graphicsBase.ShowGrid) && (canvas != null))
            {
                var line = new Rectangle();
                // Uses the canvas's set Height, which BaseCanvasSizeChanged assigns from the inner
                // area.
                line.Height = canvas.Height;
                line.Width = gridLineStrength;
                line.Fill = gridBrush;
                Canvas.SetLeft(line, x);
                Canvas.SetTop(line, 0);
                Panel.SetZIndex(line, DiagramBase.zIndexGrid);
                canvas.Children.Add(line);
                shapeList.Add(line);
            }
        }

        private void DrawHorizontalLine(Canvas canvas, double y)
        {
            if ((Global.graphicsBase.ShowGrid) && (canvas != null))
            {
                var line = new Rectangle();
                line.Width = canvas.Width;
                line.Height = gridLineStrength;
                line.Fill = gridBrush;
                Canvas.SetLeft(line, 0);
                Canvas.SetTop(line, y);
                Panel.SetZIndex(line, DiagramBase.zIndexGrid);
                canvas.Children.Add(line);
                shapeList.Add(line);
            }
        }

        public void UnDraw(Canvas canvas)
        {
            // With a null canvas the shapes stay in the list and are removed by a later call with
            // a real canvas.
            if (canvas != null)
                while (shapeList.Count > 0)
                {
                    var shape = shapeList[0];
                    shapeList.RemoveAt(0);
                    canvas.Children.Remove(shape);
                }
        }
    }
}
