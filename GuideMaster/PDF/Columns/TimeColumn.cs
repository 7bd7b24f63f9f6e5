/*
 * Shows a DateTime's time of day in a column 60 units wide. MaxChars is 0, so the grid uses
 * FixedWidth instead of the per-character width.
 */
using Spire.Pdf.Grid;
using System;
using GuideMaster.Database;

namespace GuideMaster.PDF.Columns
{
    public class TimeColumn : Column, IColumn
    {
        private DateTime date;

        public TimeColumn(Columns.ColumnType type, String name)
            : base(type, name, maxChars: 0)
        {
            FixedWidth = 60;
        }

        public override void SetValue(PdfGridRow row, object obj, object a)
        {
            // obj must not be null. Values other than a DateTime are ignored.
            if (IsVisible && obj.GetType() == typeof(DateTime))
            {
                this.date = (DateTime)obj;
                row.Cells[Index].Value = this.GetValue();
            }
        }

        public override string GetValue()
        {
            // Uses the 24-hour clock, for example "14:05:09".
            return date.ToString("HH:mm:ss");
        }
    }
}
