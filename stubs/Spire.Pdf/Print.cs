// Replaces Spire.Pdf's print settings (namespace Spire.Pdf.Print), which no package registry serves.
// Only the members GuideMaster's sequence PDF sets; PdfDocument.Print hands the saved file to the
// system's printing.
using System.Drawing.Printing;

namespace Spire.Pdf.Print
{
    /// <summary>
    /// Settings for PdfDocument.Print
    /// </summary>
    public class PdfPrintSettings
    {
        /// <summary>Printer; empty: the default printer</summary>
        public string PrinterName { get; set; }
        /// <summary>Number of copies</summary>
        public short Copies { get; set; } = 1;
        /// <summary>Colour wanted; the printer's own setting applies (see PdfDocument.Print)</summary>
        public bool Color { get; set; }
        /// <summary>Duplex wanted; the printer's own setting applies (see PdfDocument.Print)</summary>
        public Duplex Duplex { get; set; } = Duplex.Default;
        /// <summary>Name of the print job, given to the printed file</summary>
        public string DocumentName { get; set; }
    }
}
