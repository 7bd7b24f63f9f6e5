// Replaces Spire.Pdf's document model (namespace Spire.Pdf: PdfDocument, its viewer preferences,
// document information, page settings, page templates and pages, PdfPageSize), which no package
// registry serves. Only the members GuideMaster's PDF code calls. Everything drawn is recorded on the
// pages and written with PDFsharp in SaveToFile, when the page count for the page-count fields is
// known; the page templates are drawn on every page then.
using PdfSharp.Drawing;
using Spire.Pdf.Graphics;
using Spire.Pdf.Print;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Spire.Pdf
{
    /// <summary>
    /// A PDF document under construction
    /// </summary>
    public class PdfDocument
    {
        public PdfViewerPreferences ViewerPreferences { get; } = new PdfViewerPreferences();
        public PdfDocumentInformation DocumentInformation { get; } = new PdfDocumentInformation();
        /// <summary>Size and margins of the pages added with Pages.Add()</summary>
        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        /// <summary>Page templates drawn on every page; they narrow the pages' client area</summary>
        public PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();
        public PdfDocumentPageCollection Pages { get; }
        public PdfPrintSettings PrintSettings { get; } = new PdfPrintSettings();

        public PdfDocument()
        {
            Pages = new PdfDocumentPageCollection(this);
        }

        /// <summary>
        /// Writes the document as PDF file
        /// </summary>
        /// <param name="fileName">Path and name of the file</param>
        public void SaveToFile(string fileName)
        {
            var pdf = new PdfSharp.Pdf.PdfDocument();
            ViewerPreferences.WriteTo(pdf.ViewerPreferences);
            DocumentInformation.WriteTo(pdf.Info);

            int pageCount = Pages.Count;
            for (int i = 0; i < pageCount; i++)
            {
                PdfPageBase page = Pages[i];
                PdfSharp.Pdf.PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Size.Width);
                pdfPage.Height = XUnit.FromPoint(page.Size.Height);
                using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    var context = new DrawContext(gfx, i + 1, pageCount);
                    // Templates with Foreground false lie behind the page content, the others on top.
                    DrawTemplates(page, context, false);
                    page.Canvas.Render(context, page.ClientOrigin);
                    DrawTemplates(page, context, true);
                }
            }
            pdf.Save(fileName);
        }

        /// <summary>
        /// Hands the document to the system's printing: it is saved to a temporary file named after
        /// PrintSettings.DocumentName and given to the shell's "printto" verb (printer PrintSettings.PrinterName)
        /// or "print" verb (default printer) once per copy. Colour and duplex are left to the
        /// printer's settings, the shell verbs take no such options.
        /// </summary>
        public void Print()
        {
            string name = string.IsNullOrEmpty(PrintSettings.DocumentName) ? "document" : PrintSettings.DocumentName;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, name + ".pdf");
            SaveToFile(fileName);

            bool toPrinter = !string.IsNullOrEmpty(PrintSettings.PrinterName);
            for (int i = 0; i < PrintSettings.Copies; i++)
            {
                var startInfo = new ProcessStartInfo(fileName)
                {
                    UseShellExecute = true,
                    Verb = toPrinter ? "printto" : "print",
                    Arguments = toPrinter ? "\"" + PrintSettings.PrinterName + "\"" : "",
                    WindowStyle = ProcessWindowStyle.Hidden,
                };
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Ends the work on the document. Nothing stays open: SaveToFile writes and closes the file.
        /// </summary>
        public void Close()
        {
        }

        private void DrawTemplates(PdfPageBase page, DrawContext context, bool foreground)
        {
            SizeF size = page.Size;
            PdfMargins m = page.Margins;
            DrawTemplate(Template.Top, context, foreground, new PointF(m.Left, m.Top));
            DrawTemplate(Template.Left, context, foreground, new PointF(m.Left, m.Top));
            if (Template.Right != null)
                DrawTemplate(Template.Right, context, foreground, new PointF(size.Width - m.Right - Template.Right.Width, m.Top));
            if (Template.Bottom != null)
                DrawTemplate(Template.Bottom, context, foreground, new PointF(m.Left, size.Height - m.Bottom - Template.Bottom.Height));
        }

        private static void DrawTemplate(PdfPageTemplateElement template, DrawContext context, bool foreground, PointF origin)
        {
            if (template != null && template.Foreground == foreground)
                template.Graphics.Render(context, origin);
        }

        /// <summary>
        /// Space the templates take from a page's client area: left, top, right, bottom
        /// </summary>
        internal (float Left, float Top, float Right, float Bottom) TemplateInsets()
        {
            return (Template.Left?.Width ?? 0, Template.Top?.Height ?? 0,
                Template.Right?.Width ?? 0, Template.Bottom?.Height ?? 0);
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// How a viewer shows the document
    /// </summary>
    public class PdfViewerPreferences
    {
        public bool HideMenubar { get; set; }
        public bool HideToolbar { get; set; }
        public bool FitWindow { get; set; }
        /// <summary>The window title shows the document title instead of the file name</summary>
        public bool DisplayTitle { get; set; }
        public bool HideWindowUI { get; set; }

        internal void WriteTo(PdfSharp.Pdf.PdfViewerPreferences target)
        {
            target.HideMenubar = HideMenubar;
            target.HideToolbar = HideToolbar;
            target.FitWindow = FitWindow;
            target.DisplayDocTitle = DisplayTitle;
            target.HideWindowUI = HideWindowUI;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Document information dictionary
    /// </summary>
    public class PdfDocumentInformation
    {
        private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

        public string Title { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Creator { get; set; }
        /// <summary>Producer entry; PDFsharp puts its own name first when it saves ("PDFsharp ... (Original: ...)")</summary>
        public string Producer { get; set; }

        /// <summary>
        /// Sets an entry of its own in the document information
        /// </summary>
        public void SetCustomProperty(string key, string value)
        {
            customProperties[key] = value;
        }

        internal void WriteTo(PdfSharp.Pdf.PdfDocumentInformation info)
        {
            if (Title != null) info.Title = Title;
            if (Author != null) info.Author = Author;
            if (Subject != null) info.Subject = Subject;
            if (Creator != null) info.Creator = Creator;
            if (Producer != null) info.Elements.SetString("/Producer", Producer);
            foreach (var property in customProperties)
                info.Elements.SetString("/" + property.Key, property.Value ?? "");
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Size and margins of new pages
    /// </summary>
    public class PdfPageSettings
    {
        /// <summary>Page size in points</summary>
        public SizeF Size { get; set; } = PdfPageSize.A4;
        public PdfMargins Margins { get; set; } = new PdfMargins();
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Page templates at the four edges of every page
    /// </summary>
    public class PdfDocumentTemplate
    {
        public PdfPageTemplateElement Left { get; set; }
        public PdfPageTemplateElement Right { get; set; }
        public PdfPageTemplateElement Top { get; set; }
        public PdfPageTemplateElement Bottom { get; set; }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Pages of a document
    /// </summary>
    public class PdfDocumentPageCollection
    {
        private readonly PdfDocument document;
        private readonly List<PdfPageBase> pages = new List<PdfPageBase>();

        internal PdfDocumentPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count { get { return pages.Count; } }

        public PdfPageBase this[int index] { get { return pages[index]; } }

        /// <summary>
        /// Adds a page with the document's page settings
        /// </summary>
        public PdfPageBase Add()
        {
            return Add(document.PageSettings.Size, document.PageSettings.Margins);
        }

        /// <summary>
        /// Adds a page
        /// </summary>
        /// <param name="size">Page size in points</param>
        /// <param name="margins">Page margins in points</param>
        public PdfPageBase Add(SizeF size, PdfMargins margins)
        {
            var page = new PdfPageBase(document, size, margins);
            pages.Add(page);
            return page;
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// One page. Its canvas covers the client area: the page less margins and templates.
    /// </summary>
    public class PdfPageBase
    {
        internal PdfDocument Document { get; }
        internal SizeF Size { get; }
        internal PdfMargins Margins { get; }
        /// <summary>Top left corner of the client area on the page</summary>
        internal PointF ClientOrigin { get; }

        public PdfCanvas Canvas { get; }

        internal PdfPageBase(PdfDocument document, SizeF size, PdfMargins margins)
        {
            Document = document;
            Size = size;
            Margins = margins;
            var insets = document.TemplateInsets();
            ClientOrigin = new PointF(Margins.Left + insets.Left, Margins.Top + insets.Top);
            Canvas = new PdfCanvas(new SizeF(
                size.Width - Margins.Left - Margins.Right - insets.Left - insets.Right,
                size.Height - Margins.Top - Margins.Bottom - insets.Top - insets.Bottom));
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Standard page sizes in points
    /// </summary>
    public static class PdfPageSize
    {
        /// <summary>210 × 297 mm</summary>
        public static readonly SizeF A4 = new SizeF(210f / 25.4f * 72f, 297f / 25.4f * 72f);
        /// <summary>8.5 × 11 in</summary>
        public static readonly SizeF Letter = new SizeF(612f, 792f);
        /// <summary>8.5 × 14 in</summary>
        public static readonly SizeF Legal = new SizeF(612f, 1008f);
    }
}
