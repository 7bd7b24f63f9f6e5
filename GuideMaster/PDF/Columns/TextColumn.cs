/*
 * Writes any object's ToString text into a cell with a 30-character width budget. When a boolean
 * second argument is given, it colours the text green for true or red for false.
 */
using Spire.Pdf.Grid;
using System;

namespace GuideMaster.PDF.Columns
{
    public class TextColumn : Column, IColumn
    {
        private string text;

        public TextColumn(Columns.ColumnType type, String name)
            : base(type, name, maxChars: 30)
        {
        }

        public override void SetValue(PdfGridRow row, object obj1, object obj2)
        {
            if (IsVisible == false) return;
            // A null first argument leaves both the cell and the stored text untouched, but the
            // colour can still change below.
            if (obj1 != null)
            {
                this.text = obj1.ToString();
                row.Cells[Index].Value = this.GetValue();
            }
            if (obj2 != null && obj2.GetType() == typeof(Boolean))
            {
                row.Cells[Index].Style.TextBrush = (bool)obj2 ? BrushGreen : BrushRed;
            }
        }

        public override string GetValue()
        {
            return this.text;
        }
    }
}
