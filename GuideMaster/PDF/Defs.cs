/*
 * Holds the shared fonts, brushes and text alignments for PDF output, plus a default footer string
 * and a page-limit constant. Every font is Arial built through GetPdfFont and created once per
 * Defs instance. The brushes are properties over the library's stock brushes.
 */
using Spire.Pdf.Graphics;
using System.Drawing;

namespace GuideMaster.PDF
{
    public class Defs
    {
        public const string DefaultFooterText = "EXAMPLETOOLS Example Company GmbH & Co. KG\nSample Street 1\n00000 Sampletown";

        public const int MaxPages = 10;

        public PdfTrueTypeFont FontFinalSymbol { get; private set; }
        public PdfTrueTypeFont FontDocumentTitle { get; private set; }
        public PdfTrueTypeFont FontDocumentHeader { get; private set; }
        public PdfTrueTypeFont FontDocumentHeaderBold { get; private set; }
        public PdfTrueTypeFont FontSmall { get; private set; }
        public PdfTrueTypeFont FontTableHeader { get; private set; }
        public PdfTrueTypeFont FontTableData { get; private set; }
        public PdfTrueTypeFont FontFooter { get; private set; }

        public PdfBrush BrushBlack { get { return PdfBrushes.Black; } }
        public PdfBrush BrushGray { get { return PdfBrushes.Gray; } }
        public PdfBrush BrushRed { get { return PdfBrushes.Red; } }
        public PdfBrush BrushGreen { get { return PdfBrushes.DarkGreen; } }

        public PdfStringFormat FormatCenter { get; private set; }
        public PdfStringFormat FormatLeft { get; private set; }
        public PdfStringFormat FormatRight { get; private set; }
        public PdfStringFormat FormatCenterHV { get; private set; }

        public Defs()
        {
            FontFinalSymbol = GetPdfFont(60, FontStyle.Bold);
            FontDocumentTitle = GetPdfFont(24, FontStyle.Bold);
            FontDocumentHeader = GetPdfFont(16, FontStyle.Regular);
            FontDocumentHeaderBold = GetPdfFont(16, FontStyle.Bold);
            // The header and data properties hold the same font instance.
            FontTableData = FontTableHeader = GetPdfFont(11, FontStyle.Regular);
            FontSmall = GetPdfFont(11, FontStyle.Regular);
            FontFooter = GetPdfFont(10, FontStyle.Regular);

            FormatCenter = new PdfStringFormat(PdfTextAlignment.Center);
            FormatLeft = new PdfStringFormat(PdfTextAlignment.Left);
            FormatRight = new PdfStringFormat(PdfTextAlignment.Right);
            // Like FormatCenter, but also centred vertically.
            FormatCenterHV = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle);
        }

        internal PdfTrueTypeFont GetPdfFont(float size, FontStyle style = FontStyle.Regular)
        {
            // The second argument turns on Unicode mode for the TrueType font.
            return new PdfTrueTypeFont(new Font("Arial", size, style), true);
        }
    }
}
