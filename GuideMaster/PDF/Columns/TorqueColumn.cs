/*
 * PDF report column for a torque value. SetValue fills a grid row's cell from either a number or a
 * ready-made string and colours it green or red from an optional bool. GetValue formats the stored
 * value. The column width is six characters plus the length of the unit name.
 */
using OpenProtocolInterpreter;
using Spire.Pdf.Grid;
using AlredorBasics;

namespace GuideMaster.PDF.Columns
{
    public class TorqueColumn : Column, IColumn
    {
        private double torque { get; set; }
        private string torqueString { get; set; }
        public MeasureUnit.GmUnit Unit { get; set; }
        public TorqueColumn(Columns.ColumnType type, string name, MeasureUnit.GmUnit unit) : base(type, name, 6 + MeasureUnit.GetUnitName(unit).Length)
        {
            Unit = unit;
        }

        public override void SetValue(PdfGridRow row, object obj1, object obj2)
        {
            // Both fields are reset first so a value from the previous row never shows in this
            // one; an invisible column leaves them reset.
            torque = 0;
            torqueString = "";
            if (!IsVisible) return;
            if (obj1 != null)
            {
                if (obj1.GetType() == typeof(double))
                {
                    torque = (double)obj1;
                    // A zero torque leaves the cell value unset, so zero prints as blank rather
                    // than 0.00.
                    if (torque != 0)
                    {
                        row.Cells[Index].Value = GetValue();
                    }
                }
                if (obj1.GetType() == typeof(string))
                {
                    torqueString = (string)obj1;
                    if (!string.IsNullOrEmpty(torqueString))
                    {
                        row.Cells[Index].Value = GetValue();
                    }
                }
            }
            if (obj2 != null)
            {
                if (obj2.GetType() == typeof(bool))
                {
                    row.Cells[Index].Style.TextBrush = (bool)obj2 ? BrushGreen : BrushRed;
                }
            }
        }

        public override string GetValue()
        {
            string unitText = Global.settings.Pdf.ShowUnits ? MeasureUnit.GetUnitName(Unit) : "";

            // A string input leaves torque at 0, so its text is returned unchanged and without
            // units.
            if (torque == 0) return torqueString;

            // Example: 12.345 prints as 12.35 followed by the unit name, or just 12.35 when units
            // are hidden.
            return $"{torque:0.00}{unitText}";
        }

    }
}
