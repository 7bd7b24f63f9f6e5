// Replaces Spire.Pdf's automatic fields (namespace Spire.Pdf.AutomaticFields: page number, page
// count, composite text), which no package registry serves. Only the members GuideMaster's footer
// calls. The text is filled in for each page when PdfDocument.SaveToFile writes it.
using Spire.Pdf.Graphics;
using System.Drawing;

namespace Spire.Pdf.AutomaticFields
{
    /// <summary>
    /// A value known only when a page is written
    /// </summary>
    public abstract class PdfAutomaticField
    {
        internal abstract string GetValue(DrawContext context);
    }

    /// <summary>
    /// Number of the page it is drawn on, from 1
    /// </summary>
    public class PdfPageNumberField : PdfAutomaticField
    {
        internal override string GetValue(DrawContext context)
        {
            return context.PageNumber.ToString();
        }
    }

    /// <summary>
    /// Number of pages of the document
    /// </summary>
    public class PdfPageCountField : PdfAutomaticField
    {
        internal override string GetValue(DrawContext context)
        {
            return context.PageCount.ToString();
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A text whose placeholders {0}, {1}, ... are filled with the values of the fields when the page
    /// is written
    /// </summary>
    public class PdfCompositeField
    {
        private readonly PdfTrueTypeFont font;
        private readonly PdfBrush brush;
        private readonly PdfAutomaticField[] fields;

        public PdfCompositeField(PdfTrueTypeFont font, PdfBrush brush, string text, params PdfAutomaticField[] fields)
        {
            this.font = font;
            this.brush = brush;
            this.fields = fields;
            Text = text;
        }

        /// <summary>Text with placeholders</summary>
        public string Text { get; set; }
        /// <summary>Alignment inside Bounds</summary>
        public PdfStringFormat StringFormat { get; set; }
        /// <summary>Area of the text on the canvas</summary>
        public RectangleF Bounds { get; set; }

        /// <summary>
        /// Draws the field on the canvas, on every page the canvas is drawn on (a page template's)
        /// </summary>
        public void Draw(PdfCanvas graphics)
        {
            string text = Text;
            PdfStringFormat format = StringFormat;
            RectangleF bounds = Bounds;
            graphics.Add(context =>
            {
                var values = new object[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                    values[i] = fields[i].GetValue(context);
                TextDrawer.Draw(context.Gfx, TextDrawer.SplitLines(string.Format(text, values)), font, brush, bounds, format);
            });
        }
    }
}
