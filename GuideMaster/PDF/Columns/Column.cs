/*
 * Base grid column holding a header name, a width budget (MaxChars or FixedWidth), a visibility
 * flag and the cell Index assigned by the owning collection. Subclasses override the
 * three-argument SetValue to write a row cell and GetValue to format it. The base versions write
 * nothing and return an empty string.
 */
using Spire.Pdf.Grid;
using Spire.Pdf.Graphics;

namespace GuideMaster.PDF.Columns
{
    public class Column : IColumn
    {
        public bool IsVisible { get; set; }

        /// <summary>
        /// Recomputed through GetValue on every read. For CountColumn, each read therefore advances
        /// the counter.
        /// </summary>
        public string Value { get { return GetValue(); } }
        public string Header { get { return GetHeader(); } }
        public int MaxChars { get; set; }
        public int FixedWidth { get; set; }
        public Columns.ColumnType Type { get; private set; }

        private string Name { get; set; }
        /// <summary>
        /// This is the position among visible columns only. It is assigned by
        /// Columns.SetColumnIndexes and used to address row.Cells.
        /// </summary>
        public int Index { get; set; }

        public static PdfBrush BrushBlack { get { return PdfBrushes.Black; } }
        public static PdfBrush BrushRed { get { return PdfBrushes.Red; } }
        public static PdfBrush BrushGreen { get { return PdfBrushes.DarkGreen; } }

        public Column(Columns.ColumnType type, string name, int maxChars)
        {
            this.Type = type;
            this.Name = name;
            this.MaxChars = maxChars;
            this.IsVisible = true;
        }

        public virtual string GetValue()
        {
            return "";
        }

        /// <summary>
        /// Passes null as the second argument, so subclasses skip the green/red colouring.
        /// </summary>
        public void SetValue(PdfGridRow row, object obj)
        {
            SetValue(row, obj, null);
        }

        public virtual void SetValue(PdfGridRow row, object obj1, object obj2)
        {
        }

        protected virtual string GetHeader()
        {
            return Name;
        }
    }
}
