/*
 * Writes a running sequence number, optionally prefixed with text, into a row cell. The counter
 * starts at 1. Every GetValue call returns the current number and advances it, so each read of
 * GetValue or Value consumes one number.
 */
using Spire.Pdf.Grid;
using System;

namespace GuideMaster.PDF.Columns
{
    public class CountColumn : Column, IColumn
    {
        public int Counter { get; set; }
        public String preText;

        /// <summary>
        /// The width budget is the prefix length plus two characters for the number.
        /// </summary>
        public CountColumn(Columns.ColumnType type, String name, String preText = "")
            : base(type, name, maxChars: preText.Length + 2)
        {
            Counter = 1;
            this.preText = preText;
        }

        public override void SetValue(PdfGridRow row, object obj, object a)
        {
            if (IsVisible)
            {
                if (obj != null && obj.GetType() == typeof(Int32))
                {
                    // An Int32 argument restarts numbering at that value. Any other argument just
                    // continues the count.
                    Counter = (Int32)obj;
                }
                row.Cells[Index].Value = this.GetValue();
            }
        }

        public override String GetValue()
        {
            // Increments first, then prints Counter - 1. Counter 1 with preText "No." yields "No.
            // 1" and leaves Counter at 2.
            Counter++;
            if (!String.IsNullOrEmpty(preText))
            {
                return String.Format("{0} {1}", preText, Counter - 1);
            }
            return String.Format("{0}", Counter - 1);
        }
    }
}
