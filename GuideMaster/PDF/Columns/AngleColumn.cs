/*
 * Formats a double angle into a grid cell as one decimal plus an optional unit name, and colours
 * the cell green or red from a boolean flag. SetValue stores the angle in a field and GetValue
 * formats that field, so GetValue always reflects the last angle set.
 */
using Spire.Pdf.Grid;
using System;

namespace GuideMaster.PDF.Columns
{
    public class AngleColumn : Column, IColumn
    {
        public MeasureUnit.GmUnit Unit { get; set; }
        private double angle;

        /// <summary>
        /// Gives a 6-character width budget, and the unit defaults to degrees.
        /// </summary>
        public AngleColumn(Columns.ColumnType type, String name)
            : base(type, name, maxChars: 6)
        {
            this.Unit = MeasureUnit.GmUnit.Degree;
        }

        /// <summary>
        /// The width budget grows by the unit name's length; for example, a 3-character unit name
        /// gives MaxChars 9.
        /// </summary>
        public AngleColumn(Columns.ColumnType type, String name, MeasureUnit.GmUnit unit) 
            : base(type, name, maxChars: 6 + MeasureUnit.GetUnitName(unit).Length)
        {
            this.Unit = unit;
        }

        public override void SetValue(PdfGridRow row, object obj1, object obj2)
        {
            if (IsVisible == false) return;
            // Only a boxed Double counts because the type check is exact. A boxed float or int
            // leaves the stored angle unchanged.
            if (obj1 != null && obj1.GetType() == typeof(Double))
            {
                angle = (Double)obj1;
                // A zero angle writes nothing, so the cell keeps whatever value it already held.
                if (angle != 0.0)
                    row.Cells[Index].Value = this.GetValue();
            }
            if (obj2 != null && obj2.GetType() == typeof(Boolean))
            {
                row.Cells[Index].Style.TextBrush = (bool)obj2 ? BrushGreen : BrushRed;
            }
        }

        public override string GetValue()
        {
            String unitText = Global.settings.Pdf.ShowUnits ? MeasureUnit.GetUnitName(Unit) : "";
            // For example, 12.34 with ShowUnits on gives "12.3" followed by the unit name. With
            // ShowUnits off it gives "12.3".
            return String.Format("{0:0.0}{1}", angle, unitText);
        }
    }
}
