/*
 * Shows a duration in seconds with one decimal and leaves zero or negative spans blank.
 */
using Spire.Pdf.Grid;
using System;
using GuideMaster.Database;

namespace GuideMaster.PDF.Columns
{
    public class TimeSpanColumn : Column, IColumn
    {
        private TimeSpan timeSpan;

        public TimeSpanColumn(Columns.ColumnType type, String name)
            : base(type, name, maxChars: 5)
        {
        }

        public override void SetValue(PdfGridRow row, object obj, object a)
        {
            if (IsVisible && obj.GetType() == typeof(TimeSpan))
            {
                this.timeSpan = (TimeSpan)obj;
                row.Cells[Index].Value = this.GetValue();
            }
        }

        public override string GetValue()
        {
            // The trailing s is a literal in the format string, so 12.5 seconds prints "12.5s". A
            // zero span returns an empty string.
            if (timeSpan.TotalSeconds > 0.0)
                return timeSpan.TotalSeconds.ToString("0.0s");
            else
                return "";
        }
    }
}
