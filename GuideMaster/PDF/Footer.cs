/*
 * Builds a footer page template for a PDF document, spanning the full paper width and as tall as
 * the bottom margin. It draws a grey rule along its top edge, optional left-aligned footer text
 * beneath it, and an optional right-aligned page-number field that the library fills in per page
 * from the localized pattern.
 */
using Spire.Pdf;
using Spire.Pdf.AutomaticFields;
using Spire.Pdf.Graphics;
using System.Drawing;

namespace GuideMaster.PDF
{
    public static class Footer
    {
        public static PdfPageTemplateElement CreateFooterTemplate(
            PdfDocument doc, PdfMargins margins, Defs defs,
            string footerText, bool showPageNumbers)
        {
            var paperSize = doc.PageSettings.Size;
            // Foreground false places the template behind the page content.
            var template = new PdfPageTemplateElement(paperSize.Width, margins.Bottom) { Foreground = false };
            float x = margins.Left;
            float y = 0;

            // The rule is drawn only when text or page numbers follow it. The 3-unit step keeps
            // that content clear of the line.
            if (!string.IsNullOrEmpty(footerText) | showPageNumbers)
            {
                PdfPen pen = new PdfPen(PdfBrushes.Gray, 1f);
                template.Graphics.DrawLine(pen, x, y, paperSize.Width - x, y);
                y = y + 3;
            }
            if (!string.IsNullOrEmpty(footerText))
            {
                var footerFormat = new PdfStringFormat(PdfTextAlignment.Left);
                template.Graphics.DrawString(
                    footerText, defs.FontFooter, PdfBrushes.Gray, x, y, footerFormat);
            }
            if (showPageNumbers)
            {
                var pageNumberField = new PdfPageNumberField();
                var pageCountField = new PdfPageCountField();
                // Passes {0} and {1} into the localized pattern so the composite field can
                // substitute the page number and page count.
                var text = CreateSequencePdf.GetLocPdf("PDF_Doc_PageNumber", "{0}", "{1}");
                var compositeFiled = new PdfCompositeField(
                    defs.FontFooter, PdfBrushes.Gray, text, pageNumberField, pageCountField)
                {
                    StringFormat = new PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Top),
                };
                // Measures the pattern text to size the bounds. The right edge sits at paper width
                // minus the left margin, mirroring the left inset.
                var size = defs.FontFooter.MeasureString(compositeFiled.Text);
                compositeFiled.Bounds = new RectangleF(
                    paperSize.Width - x - size.Width, y, size.Width, size.Height);
                compositeFiled.Draw(template.Graphics);
            }
            return template;
        }
    }
}
