/*
 * Ordered collection of PDF grid columns that tracks which columns are visible and gives each
 * visible one a consecutive cell index. Two indexers find a column either by visible index or by
 * ColumnType, and the width totals sum only visible columns. SetVisibility derives torque and
 * angle visibility from the tightening elements, applies the PDF settings, then renumbers. The
 * grid must be built after any visibility change, so its column count and the cell indexes agree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace GuideMaster.PDF.Columns
{
    public class Columns
    {
        public enum ColumnType
        {
            SeqNumber,
            TighteningNumber,
            MinTorque, TargetTorque, MaxTorque, FinalTorque,
            MinAngle, TargetAngle, MaxAngle, FinalAngle,
            Time, TimeSpan,
            Valid,
            SeqElement, SeqText, Result,
            StartTorque
        }

        private List<Column> ColumnList { get; set; }
        /// <summary>
        /// Filters on IsVisible because hidden columns keep their old Index values. Returns null
        /// when no visible column has that index.
        /// </summary>
        public Column this[int i]
        {
            get { return ColumnList.Where(c => c.IsVisible && c.Index == i).FirstOrDefault(); }
        }

        /// <summary>
        /// Returns the first column of that type, visible or not, or null if no such column was
        /// added.
        /// </summary>
        public Column this[ColumnType type]
        {
            get { return ColumnList.Where(c => c.Type == type).FirstOrDefault(); }
        }

        /// <summary>
        /// Counts visible columns only, and this count becomes the grid's column count.
        /// </summary>
        public int Count { get { return ColumnList.Where(c => c.IsVisible).Count(); } }
        public int TotalMaxChars
        { 
            get
            {
                return ColumnList.Where(c => c.IsVisible)
                                        .Sum(c => c.MaxChars);
            }
        }
        public int TotalFixedWidth
        {
            get
            {
                return ColumnList.Where(c => c.IsVisible)
                                        .Sum(c => c.FixedWidth);
            }
        }
        public bool TitleRowUsed { get; private set; }

        public Columns()
        {
            ColumnList = new List<Column>();
        }

        /// <summary>
        /// Renumbers after every add so Index is valid at once. TitleRowUsed becomes true when any
        /// column has a non-empty header and is never reset.
        /// </summary>
        public void Add(Column column)
        {
            ColumnList.Add(column);
            SetColumnIndexes();
            if (!string.IsNullOrEmpty(column.Header))
                TitleRowUsed = true;
        }

        /// <summary>
        /// Example: visibility flags true, false, true give indexes 0, unchanged, 1.
        /// </summary>
        public void SetColumnIndexes()
        {
            int i = 0;
            foreach (var column in ColumnList)
            {
                if (column.IsVisible)
                    column.Index = i++;
            }
        }

        public void SetVisibility(PdfSettings pdfSettings, ObservableCollection<SequenceElement> elementList)
        {
            // True when at least one tightening element has a measure type other than JNA. The
            // angle flag below likewise checks for a type other than JNT.
            bool showTorqueColumns = elementList
                .Where(e => e.ElementType == SequenceElementType.Tightening)
                .FirstOrDefault(e => ((SE_Tightening)e).Tightening.Type != MeasureType.GmMeasureType.JNA)
                != null;
            bool showAngleColumns = elementList
                .Where(e => e.ElementType == SequenceElementType.Tightening)
                .FirstOrDefault(e => ((SE_Tightening)e).Tightening.Type != MeasureType.GmMeasureType.JNT)
                != null;

            foreach (var column in ColumnList)
            {
                // Uses an exact type comparison, so subclasses of TorqueColumn or AngleColumn are
                // not matched.
                if (column.GetType() == typeof(TorqueColumn))
                    column.IsVisible = showTorqueColumns;
                if (column.GetType() == typeof(AngleColumn))
                    column.IsVisible = showAngleColumns;

                // The &= operator only narrows visibility, so a column hidden by the torque/angle
                // check stays hidden whatever the setting, while Time is assigned outright. These
                // lines run inside the loop, so they narrow again any torque or angle flag a later
                // iteration resets.
                if (this[ColumnType.MinTorque] != null)
                {
                    this[ColumnType.MinTorque].IsVisible &= pdfSettings.ShowLimitsColumns;
                    this[ColumnType.MaxTorque].IsVisible &= pdfSettings.ShowLimitsColumns;
                    this[ColumnType.MinAngle].IsVisible &= pdfSettings.ShowLimitsColumns;
                    this[ColumnType.MaxAngle].IsVisible &= pdfSettings.ShowLimitsColumns;

                    this[ColumnType.TargetTorque].IsVisible &= pdfSettings.ShowTargetColumn;
                    this[ColumnType.TargetAngle].IsVisible &= pdfSettings.ShowTargetColumn;

                    this[ColumnType.Time].IsVisible = pdfSettings.ShowTimeColumn;
                }

                if (this[ColumnType.TighteningNumber] != null)
                {
                    this[ColumnType.TighteningNumber].IsVisible = pdfSettings.ShowNumberColumn;
                }

                // Takes its visibility straight from the setting, overriding any earlier value.
                this[ColumnType.TimeSpan].IsVisible = pdfSettings.ShowTimeSpanColumn;
            }
            // Renumbers so the indexes match the new visible set before the grid is created.
            SetColumnIndexes();
        }
    }
}
