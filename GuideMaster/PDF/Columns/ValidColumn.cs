/*
 * PDF report column that shows a check mark, a cross or nothing from a nullable bool, in a column
 * fixed at width 20.
 */
using Spire.Pdf.Graphics;
using Spire.Pdf.Grid;
using AlredorBasics;

namespace GuideMaster.PDF.Columns
{
    public class ValidColumn : Column, IColumn
    {
        private bool? valid;

        public ValidColumn(Columns.ColumnType type, string name) : base(type, name, 0)
        {
            FixedWidth = 20;
        }

        public override void SetValue(PdfGridRow row, object obj, object a)
        {
            if (!IsVisible) return;
            // Null is accepted and prints empty but red, since only true selects dark green;
            // values of any other type are ignored and leave the cell untouched.
            if (obj == null || obj.GetType() == typeof(bool))
            {
                valid = (bool?)obj;
                row.Cells[Index].Value = GetValue();
                row.Cells[Index].Style.TextBrush = valid == true ? PdfBrushes.DarkGreen : PdfBrushes.Red;
            }
        }

        public override string GetValue()
        {
            if (valid == true) return "√";
            else if (valid == false) return "X";
            else return "";  // when column not yet set
        }

    }
}
