// Replaces Spire.Pdf's drawing types (namespace Spire.Pdf.Graphics: canvas, margins, unit
// conversion, page templates, TrueType fonts, brushes, pens, string formats, images, layout
// result), which no package registry serves. Only the members GuideMaster's PDF code calls. A canvas
// records what is drawn on it; PdfDocument.SaveToFile plays it back on PDFsharp's XGraphics.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Spire.Pdf.Graphics
{
    /// <summary>
    /// What a recorded drawing is played back on: the PDFsharp page and the page's number
    /// </summary>
    internal class DrawContext
    {
        public XGraphics Gfx { get; }
        /// <summary>Number of the page, from 1</summary>
        public int PageNumber { get; }
        public int PageCount { get; }

        public DrawContext(XGraphics gfx, int pageNumber, int pageCount)
        {
            Gfx = gfx;
            PageNumber = pageNumber;
            PageCount = pageCount;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Drawing surface of a page's client area or of a page template; coordinates in points from its
    /// top left corner
    /// </summary>
    public class PdfCanvas
    {
        private readonly List<Action<DrawContext>> drawings = new List<Action<DrawContext>>();

        internal PdfCanvas(SizeF clientSize)
        {
            ClientSize = clientSize;
        }

        /// <summary>Size of the drawing area in points</summary>
        public SizeF ClientSize { get; }

        /// <summary>
        /// Draws a text; x is its left edge, centre or right edge as the format aligns it, y its top.
        /// Line breaks start new lines.
        /// </summary>
        public void DrawString(string s, PdfTrueTypeFont font, PdfBrush brush, float x, float y, PdfStringFormat format)
        {
            List<string> lines = TextDrawer.SplitLines(s);
            drawings.Add(c => TextDrawer.Draw(c.Gfx, lines, font, brush, new RectangleF(x, y, 0, 0), format));
        }

        /// <summary>
        /// Draws an image scaled to the given size
        /// </summary>
        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            drawings.Add(c => c.Gfx.DrawImage(image.XImage, x, y, width, height));
        }

        public void DrawLine(PdfPen pen, PointF point1, PointF point2)
        {
            DrawLine(pen, point1.X, point1.Y, point2.X, point2.Y);
        }

        public void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2)
        {
            if (pen.IsInvisible)
                return;
            drawings.Add(c => c.Gfx.DrawLine(pen.XPen, x1, y1, x2, y2));
        }

        /// <summary>
        /// Fills a rectangle (grid cell backgrounds)
        /// </summary>
        internal void FillRectangle(PdfBrush brush, RectangleF rect)
        {
            if (brush.IsInvisible)
                return;
            drawings.Add(c => c.Gfx.DrawRectangle(brush.XBrush, rect.X, rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// Draws lines of text aligned inside a rectangle (grid cells)
        /// </summary>
        internal void DrawLines(List<string> lines, PdfTrueTypeFont font, PdfBrush brush, RectangleF rect, PdfStringFormat format)
        {
            drawings.Add(c => TextDrawer.Draw(c.Gfx, lines, font, brush, rect, format));
        }

        /// <summary>
        /// Records a drawing that needs the page it lands on (automatic fields)
        /// </summary>
        internal void Add(Action<DrawContext> drawing)
        {
            drawings.Add(drawing);
        }

        /// <summary>
        /// Plays the recorded drawings back with the canvas' top left corner at origin
        /// </summary>
        internal void Render(DrawContext context, PointF origin)
        {
            XGraphicsState state = context.Gfx.Save();
            context.Gfx.TranslateTransform(origin.X, origin.Y);
            foreach (var drawing in drawings)
                drawing(context);
            context.Gfx.Restore(state);
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Lays out and draws lines of text
    /// </summary>
    internal static class TextDrawer
    {
        /// <summary>
        /// Splits at line breaks (\r\n or \n); null gives one empty line
        /// </summary>
        public static List<string> SplitLines(string text)
        {
            return new List<string>((text ?? "").Replace("\r\n", "\n").Split('\n'));
        }

        /// <summary>
        /// Splits at line breaks and wraps each line at spaces so that it fits into maxWidth; a word
        /// wider than maxWidth keeps a line of its own
        /// </summary>
        public static List<string> WrapLines(string text, PdfTrueTypeFont font, float maxWidth)
        {
            var result = new List<string>();
            foreach (string line in SplitLines(text))
            {
                string current = null;
                foreach (string word in line.Split(' '))
                {
                    string candidate = current == null ? word : current + " " + word;
                    if (current != null && font.MeasureWidth(candidate) > maxWidth)
                    {
                        result.Add(current);
                        current = word;
                    }
                    else
                        current = candidate;
                }
                result.Add(current);
            }
            return result;
        }

        /// <summary>
        /// Draws the lines inside rect as the format aligns them; a rectangle of size 0 makes its
        /// corner the anchor point
        /// </summary>
        public static void Draw(XGraphics gfx, List<string> lines, PdfTrueTypeFont font, PdfBrush brush, RectangleF rect, PdfStringFormat format)
        {
            if (brush.IsInvisible)
                return;
            format = format ?? new PdfStringFormat(PdfTextAlignment.Left);
            float lineHeight = font.Height;
            float y = rect.Y;
            if (format.LineAlignment == PdfVerticalAlignment.Middle)
                y += (rect.Height - lines.Count * lineHeight) / 2;
            foreach (string line in lines)
            {
                if (line.Length > 0)
                {
                    float width = font.MeasureWidth(line);
                    float x = rect.X;
                    if (format.Alignment == PdfTextAlignment.Center)
                        x += (rect.Width - width) / 2;
                    else if (format.Alignment == PdfTextAlignment.Right)
                        x += rect.Width - width;
                    gfx.DrawString(line, font.XFont, brush.XBrush, x, y, XStringFormats.TopLeft);
                }
                y += lineHeight;
            }
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Page margins in points
    /// </summary>
    public class PdfMargins
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public PdfMargins()
        {
        }

        /// <summary>
        /// The same margin on all four sides
        /// </summary>
        public PdfMargins(float margin)
        {
            Left = Top = Right = Bottom = margin;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Units of length
    /// </summary>
    public enum PdfGraphicsUnit
    {
        Centimeter,
        Millimeter,
        Point,
    }

    /// <summary>
    /// Converts lengths between units
    /// </summary>
    public class PdfUnitConvertor
    {
        public float ConvertUnits(float value, PdfGraphicsUnit from, PdfGraphicsUnit to)
        {
            return value * PointsPerUnit(from) / PointsPerUnit(to);
        }

        private static float PointsPerUnit(PdfGraphicsUnit unit)
        {
            switch (unit)
            {
                case PdfGraphicsUnit.Centimeter:
                    return 72f / 2.54f;
                case PdfGraphicsUnit.Millimeter:
                    return 72f / 25.4f;
                default:
                    return 1f;
            }
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A page template: an area at one edge of every page with its own drawing surface
    /// </summary>
    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(float width, float height)
        {
            Width = width;
            Height = height;
            Graphics = new PdfCanvas(new SizeF(width, height));
        }

        internal float Width { get; }
        internal float Height { get; }

        /// <summary>True: drawn over the page content; false: behind it</summary>
        public bool Foreground { get; set; }

        /// <summary>Drawing surface; what is drawn there appears on every page</summary>
        public PdfCanvas Graphics { get; }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A TrueType font (embedded by PDFsharp)
    /// </summary>
    public class PdfTrueTypeFont
    {
        private static XGraphics measureContext;

        internal XFont XFont { get; }

        /// <summary>
        /// Font of the given family, size (points) and bold/italic style
        /// </summary>
        /// <param name="font">Family, size and style</param>
        /// <param name="unicode">true: Unicode encoding (all characters); false: WinAnsi</param>
        public PdfTrueTypeFont(Font font, bool unicode)
            : this(font.Name, font.SizeInPoints, font.Bold, font.Italic, unicode)
        {
        }

        internal PdfTrueTypeFont(string family, float size, bool bold, bool italic, bool unicode)
        {
            FontSetup.Ensure();
            XFontStyleEx style = bold
                ? (italic ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold)
                : (italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            XFont = new XFont(family, size, style,
                new XPdfFontOptions(unicode ? PdfSharp.Pdf.PdfFontEncoding.Unicode : PdfSharp.Pdf.PdfFontEncoding.WinAnsi));
        }

        /// <summary>Line height in points</summary>
        public float Height { get { return (float)XFont.GetHeight(); } }

        /// <summary>
        /// Size of the text in points: the widest line and the height of all lines
        /// </summary>
        public SizeF MeasureString(string text)
        {
            List<string> lines = TextDrawer.SplitLines(text);
            float width = 0;
            foreach (string line in lines)
                width = Math.Max(width, MeasureWidth(line));
            return new SizeF(width, lines.Count * Height);
        }

        internal float MeasureWidth(string line)
        {
            if (string.IsNullOrEmpty(line))
                return 0;
            measureContext = measureContext ?? XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return (float)measureContext.MeasureString(line, XFont).Width;
        }
    }

    /// <summary>
    /// PDFsharp's core build finds fonts through a font resolver. Without one set by the
    /// application, it uses the Windows fonts when running on Windows.
    /// </summary>
    internal static class FontSetup
    {
        private static bool done;

        public static void Ensure()
        {
            if (done)
                return;
            done = true;
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A solid colour for text and fills
    /// </summary>
    public class PdfBrush
    {
        internal XColor Color { get; }
        internal XBrush XBrush { get; }
        /// <summary>A fully transparent brush draws nothing</summary>
        internal bool IsInvisible { get { return Color.A == 0; } }

        internal PdfBrush(XColor color)
        {
            Color = color;
            XBrush = new XSolidBrush(color);
        }
    }

    /// <summary>
    /// Brushes of the named colours
    /// </summary>
    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush(XColors.Black);
        public static PdfBrush Gray { get; } = new PdfBrush(XColors.Gray);
        public static PdfBrush Red { get; } = new PdfBrush(XColors.Red);
        public static PdfBrush DarkGreen { get; } = new PdfBrush(XColors.DarkGreen);
        public static PdfBrush WhiteSmoke { get; } = new PdfBrush(XColors.WhiteSmoke);
        public static PdfBrush Transparent { get; } = new PdfBrush(XColors.Transparent);
    }

    /// <summary>
    /// A pen for lines and borders in the colour of a brush
    /// </summary>
    public class PdfPen
    {
        internal XPen XPen { get; }
        internal bool IsInvisible { get; }

        /// <summary>
        /// Pen 1 point wide
        /// </summary>
        public PdfPen(PdfBrush brush) : this(brush, 1f)
        {
        }

        public PdfPen(PdfBrush brush, float width)
        {
            XPen = new XPen(brush.Color, width);
            IsInvisible = brush.IsInvisible;
        }
    }

    //---------------------------------------------------------------------------------------------

    public enum PdfTextAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum PdfVerticalAlignment
    {
        Top,
        Middle,
    }

    /// <summary>
    /// Horizontal and vertical alignment of a text
    /// </summary>
    public class PdfStringFormat
    {
        internal PdfTextAlignment Alignment { get; }
        internal PdfVerticalAlignment LineAlignment { get; }

        public PdfStringFormat(PdfTextAlignment alignment) : this(alignment, PdfVerticalAlignment.Top)
        {
        }

        public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment)
        {
            Alignment = alignment;
            LineAlignment = lineAlignment;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// An image (PNG, JPEG, BMP) for drawing
    /// </summary>
    public class PdfImage
    {
        internal XImage XImage { get; }

        private PdfImage(byte[] data)
        {
            XImage = XImage.FromStream(new MemoryStream(data));
        }

        /// <summary>Width in pixels</summary>
        public int Width { get { return XImage.PixelWidth; } }
        /// <summary>Height in pixels</summary>
        public int Height { get { return XImage.PixelHeight; } }

        public static PdfImage FromFile(string fileName)
        {
            return new PdfImage(File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Reads the image the stream holds, from its start: the image is the whole stream, also
        /// when it was just written and stands at its end. The stream may be closed afterwards.
        /// </summary>
        public static PdfImage FromStream(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new PdfImage(copy.ToArray());
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Where a grid ended up: the last page it was drawn on and its area there
    /// </summary>
    public class PdfLayoutResult
    {
        internal PdfLayoutResult(PdfPageBase page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public PdfPageBase Page { get; }
        /// <summary>Area on Page, in the coordinates of the page's canvas</summary>
        public RectangleF Bounds { get; }
    }
}
