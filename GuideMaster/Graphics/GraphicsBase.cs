/*
 * Manages a drawing surface: a transparent, clipped inner canvas set 4 units inside a base canvas,
 * to which callers add and remove elements. Left-button and move events on the inner canvas become
 * protected events for subclasses, with move positions scaled to 0..100 of ActiveArea. ActiveArea
 * is reset to the whole inner canvas on each inner resize. Each base resize re-sizes the inner
 * canvas and re-adds it. GetImageSource renders the inner canvas into a frozen bitmap.
 */
using GuideMaster.ImageAssistant;
using MyDebug;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GuideMaster.Graphics
{
    public class GraphicsBase
    {
        private Canvas baseCanvas;
        public Canvas innerCanvas;

        private const int zIndexBaseCanvas = -10;
        private const int zIndexInnerCanvas = 0;
        /// <summary>
        /// Given in inner-canvas coordinates and used for hit tests and mouse scaling.
        /// InnerCanvasSizeChanged overwrites it, so a value set from outside lasts only until the
        /// next inner resize.
        /// </summary>
        public Rect ActiveArea { get; set; }

        public GraphicsBase(Canvas canvas)
        {
            this.baseCanvas = canvas;
            baseCanvas.SizeChanged += new SizeChangedEventHandler(BaseCanvasSizeChanged);

            // Runs a first layout pass so the base canvas has an actual size before that size is
            // copied to the inner canvas below.
            Size size = new Size(100, 100);
            baseCanvas.Measure(size);
            baseCanvas.Arrange(new Rect(size));
            baseCanvas.Background = Brushes.Transparent;
            Panel.SetZIndex(baseCanvas, zIndexBaseCanvas);

            innerCanvas = new Canvas();
            innerCanvas.ClipToBounds = true;
            innerCanvas.SizeChanged += new SizeChangedEventHandler(InnerCanvasSizeChanged);
            innerCanvas.Width = baseCanvas.ActualWidth;
            innerCanvas.Height = baseCanvas.ActualHeight;
            Size s = new Size(baseCanvas.ActualWidth, baseCanvas.ActualHeight);
            innerCanvas.Measure(s);
            innerCanvas.Arrange(new Rect(s));
            innerCanvas.Background = Brushes.Transparent;
            Panel.SetZIndex(innerCanvas, zIndexInnerCanvas);
            innerCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(InnerCanvas_MouseLeftButtonDown);
            innerCanvas.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(InnerCanvas_MouseLeftButtonUp);
            innerCanvas.MouseMove += new MouseEventHandler(InnerCanvas_MouseMove);
            ActiveArea = new Rect(0, 0, innerCanvas.Width, innerCanvas.Height);
        }

        /// <summary>
        /// Uses the inner canvas's current actual size at 96 DPI. A VisualBrush with an absolute
        /// viewbox at (0,0) draws the canvas content without its 4-unit offset in the base canvas.
        /// Freezing makes the bitmap read-only and usable across threads.
        /// </summary>
        public ImageSource GetImageSource()
        {
            Canvas c = innerCanvas;
            if (c == null)
            {
                return null;
            }

            int w = (int)c.ActualWidth;
            int h = (int)c.ActualHeight;

            innerCanvas.InvalidateMeasure();
            innerCanvas.UpdateLayout();
            RenderTargetBitmap rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(c) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, w, h) };
                dc.DrawRectangle(vb, null, new Rect(0, 0, w, h));
            }
            rtb.Render(dv);
            rtb.Freeze();

            return rtb;
        }

        protected event EventHandler<MouseButtonEventArgs> MouseDownOnElement;
        protected event EventHandler<MouseButtonEventArgs> MouseDownOutsideElement;
        protected event EventHandler<MouseButtonEventArgs> MouseUp;
        protected event EventHandler<MyMouseEventArgs> MouseMove;
        /// <summary>
        /// Checks children in insertion order. The first child under the pointer becomes the sender
        /// of MouseDownOnElement, and the method returns even when no handler is attached.
        /// Otherwise MouseDownOutsideElement is raised with a null sender.
        /// </summary>
        private void InnerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDbg.WriteLine("InnerCanvas_MouseLeftButtonDown");
            foreach (UIElement element in innerCanvas.Children)
            {
                if (element.IsMouseOver)
                {
                    MouseDownOnElement?.Invoke(element, e);
                    return;
                }
            }

            MouseDownOutsideElement?.Invoke(null, e);
        }

        private void InnerCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseUp?.Invoke(innerCanvas, e);
        }


        /// <summary>
        /// Raised only while the pointer is over the inner canvas and a handler is attached. With
        /// ActiveArea (20,10,200,100) and the pointer at (120,60), the shifted point is (100,50)
        /// and the scaled point is (50,50). Points outside ActiveArea give values below 0 or above
        /// 100.
        /// </summary>
        private void InnerCanvas_MouseMove(object sender, MouseEventArgs e)
        {

            if (MouseMove != null && innerCanvas.IsMouseOver)
            {
                Point pTransformed = e.GetPosition(innerCanvas);
                // zerpflück Verschiebung
                var pShifted = new Point(pTransformed.X - ActiveArea.X, pTransformed.Y - ActiveArea.Y);
                // normiert auf 0..100
                var pNormed = new Point(pShifted.X / ActiveArea.Width * 100, pShifted.Y / ActiveArea.Height * 100);

                MyMouseEventArgs mouseEventArgs = new MyMouseEventArgs();
                mouseEventArgs.e = e;
                mouseEventArgs.p = pNormed;
                MouseMove(innerCanvas, mouseEventArgs);
            }
        }

        /// <summary>
        /// Returns the raw position relative to the inner canvas, without the ActiveArea scaling
        /// that MouseMove applies.
        /// </summary>
        public MyPoint5 GetMousePositionInCanvas(MouseEventArgs e)
        {
            MyPoint5 p = new MyPoint5(e.GetPosition(innerCanvas));
            return p;
        }

        /// <summary>
        /// Bounds are measured with a 1-unit pen, so the path's own stroke width is ignored.
        /// </summary>
        private bool IsInsideCanvas(Path p)
        {
            Rect r = p.Data.GetRenderBounds(new Pen(Brushes.Black, 1));
            return IsInsideCanvas(r);
        }

        /// <summary>
        /// For an axis-aligned rectangle, testing the top-left and bottom-right corners is enough.
        /// </summary>
        private bool IsInsideCanvas(Rect r)
        {
            if (!IsInsideCanvas(new Point(r.Left, r.Top))) return false;
            if (!IsInsideCanvas(new Point(r.Left + r.Width, r.Top + r.Height))) return false;
            return true;
        }

        /// <summary>
        /// Compares against the inner canvas's set Width and Height, not its actual size.
        /// </summary>
        private bool IsInsideCanvas(Point p)
        {
            return IsInsideArea(new Rect(0, 0, innerCanvas.Width, innerCanvas.Height), p);
        }

        public bool IsInsideActiveArea(Marker m)
        {
            return IsInsideActiveArea(m.MarkerPath);
        }

        /// <summary>
        /// A null path counts as outside.
        /// </summary>
        public bool IsInsideActiveArea(Path p)
        {
            if (p == null) return false;
            Rect r = p.Data.GetRenderBounds(new Pen(Brushes.Black, 1));
            return IsInsideActiveArea(r);
        }

        public bool IsInsideActiveArea(Rect r)
        {
            if (!IsInsideArea(ActiveArea, new Point(r.Left, r.Top))) return false;
            if (!IsInsideArea(ActiveArea, new Point(r.Left + r.Width, r.Top + r.Height))) return false;
            return true;
        }


        /// <summary>
        /// The left and top edges count as inside and the right and bottom edges as outside. In
        /// area (0,0,100,100), x=0 is inside and x=100 is outside, so a rectangle that ends exactly
        /// on the right edge counts as outside.
        /// </summary>
        private bool IsInsideArea(Rect area, Point p)
        {
            return p.X >= area.X && p.Y >= area.Y && p.X < area.X + area.Width && p.Y < area.Y + area.Height;
        }

        public void AddElement(UIElement element)
        {
            if (element == null) return; // kann beim Rechtsklick passieren
            innerCanvas.Children.Add(element);
        }

        internal int GetInnerCanvasCildrenCount()
        {
            return innerCanvas.Children.Count;
        }

        public void RemoveAllElements()
        {
            // Removing from the front until the collection is empty avoids changing it while
            // enumerating it.
            while (innerCanvas.Children.Count > 0) // hier KEIN Foreach
            {
                innerCanvas.Children.RemoveAt(0);
            }
        }

        public void RemoveElement(UIElement element)
        {
            if (element == null) return; // kann beim Rechtsklick passieren
            innerCanvas.Children.Remove(element);
        }

        /// <summary>
        /// Discards any custom ActiveArea and resets it to the whole inner canvas at its set size.
        /// </summary>
        private void InnerCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ActiveArea = new Rect(0, 0, innerCanvas.Width, innerCanvas.Height);
        }

        /// <summary>
        /// Skipped while the base canvas has zero size. The inner canvas is removed and then added
        /// back, so it ends up a child of the base canvas exactly once, sized and placed to the
        /// inner area.
        /// </summary>
        private void BaseCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas c = sender as Canvas;
            if (c == null)
            {
                c = baseCanvas;
            }

            if (c == null || c.ActualWidth == 0 || c.ActualHeight == 0) return;

            if (innerCanvas != null)
            {
                baseCanvas.Children.Remove(innerCanvas);
            }

            Rect r = GetInnerArea(baseCanvas);
            innerCanvas.Width = r.Width;
            innerCanvas.Height = r.Height;
            Canvas.SetLeft(innerCanvas, r.X);
            Canvas.SetTop(innerCanvas, r.Y);
            Panel.SetZIndex(innerCanvas, zIndexInnerCanvas);

            baseCanvas.Children.Add(innerCanvas);
        }

        /// <summary>
        /// Leaves a 4-unit border on each side. For example, a 300x200 base gives the inner
        /// rectangle (4,4,292,192).
        /// </summary>
        private Rect GetInnerArea(Canvas canvas)
        {
            Rect r = new Rect() { X = 4, Y = 4, Width = canvas.ActualWidth - 8, Height = canvas.ActualHeight - 8 }; // Rand für zu messende Images
            return r;
        }
    }
}
