/*
 * Wraps a Spire PdfGrid whose layout comes from a Columns collection. The expected order is
 * AddColumn for each column, optionally SetVisibility, then CreatePdfGrid. Visibility must be
 * settled before building, because the grid's column count and widths come from the visible set.
 * Rows added to Grid are then filled through SetValue, which routes each value by ColumnType to
 * the column that writes the cell. Widths split the space left after fixed-width columns in
 * proportion to MaxChars.
 */
using Spire.Pdf.Grid;
using Spire.Pdf.Graphics;
using GuideMaster.PDF.Columns;
using System.Linq;
using System.Collections.ObjectModel;

namespace GuideMaster.PDF
{
    public class UniversalGrid
    {
        public enum TitleRowMode { Off, On, Auto }
        /// <summary>
        /// Copied from the columns when the grid is built. RemoveRowsExceptTitle uses it to know
        /// whether row 0 is a header.
        /// </summary>
        private bool titleRowUsed = false;

        public PdfGrid Grid { get; private set; }
        public TitleRowMode TitleMode { get; } = TitleRowMode.Auto;
        public float CellPadding { get; set; } = 3.0f;
        public Columns.Columns ElementColumns { get; set; } = new Columns.Columns();

        public UniversalGrid()
        {
        }

        public void SetValue(PdfGridRow row, Columns.Columns.ColumnType columnType, object obj)
        {
            SetValue(row, columnType, obj, null);
        }

        public void SetValue(PdfGridRow row, Columns.Columns.ColumnType columnType, object obj1, object obj2)
        {
            // A null row, or a type with no added column, is ignored without error.
            if (row == null) return;
            var column = this.ElementColumns[columnType];
            if (column == null) return;

            // Each column subclass checks its own IsVisible, so hidden columns write no cell.
            column.SetValue(row, obj1, obj2);
        }

        public void AddColumn(Column column)
        {
            ElementColumns.Add(column);
        }

        public void CreatePdfGrid(Defs defs, float totalWidth)
        {
            this.Grid = CreateGridWithTitleRow(defs, ElementColumns, totalWidth);
            this.Grid.Style.CellPadding.All = this.CellPadding;
        }

        public void RemoveRowsExceptTitle()
        {
            // Keeps row 0 when it is the title row and removes every row after it.
            if (titleRowUsed)
                Grid.Rows.RemoveRange(1, Grid.Rows.Count - 1);
            else
                Grid.Rows.Clear();
        }

        /// <summary>
        /// Adopts the visibility of each column in the column list to the given pdfSettings.
        /// </summary>
        public void SetVisibility(PdfSettings pdfSettings, ObservableCollection<SequenceElement> elementList)
        {
            this.ElementColumns.SetVisibility(pdfSettings, elementList);
        }

        private PdfGrid CreateGridWithTitleRow(Defs defs, Columns.Columns columns, float totalWidth)
        {
            var fontFormat = new PdfStringFormat(PdfTextAlignment.Center, PdfVerticalAlignment.Middle);
            titleRowUsed = columns.TitleRowUsed;

            var grid = new PdfGrid();
            grid.Columns.Add(columns.Count);

            // Calculate width per character
            float totalMaxChars = columns.TotalMaxChars;
            // Example: a total width of 500 with one fixed column of 60, and visible MaxChars
            // summing to 88, gives 5 units per character. A 6-character angle column then gets 30.
            float charWidth = (totalWidth - columns.TotalFixedWidth) / totalMaxChars;

            // columns[i] is the visible column whose Index is i, so grid column i lines up with
            // that column's cell Index.
            for (int i = 0; i < columns.Count; ++i)
            {
                // Columns with MaxChars 0, such as TimeColumn, take their FixedWidth instead.
                if (columns[i].MaxChars > 0)
                    grid.Columns[i].Width = columns[i].MaxChars * charWidth;
                else
                    grid.Columns[i].Width = columns[i].FixedWidth;
            }

            // The header row is added only when some column had a non-empty header when it was
            // added.
            if (columns.TitleRowUsed)
            {
                var row = grid.Rows.Add();
                row.Style.Font = defs.FontTableHeader;

                for (int i = 0; i < columns.Count; ++i)
                {
                    row.Cells[i].Value = columns[i].Header;
                    row.Cells[i].StringFormat = fontFormat;
                    // Header cells get transparent borders except for black lines on the outer
                    // left and right edges and to the right of the final torque and final angle
                    // columns.
                    row.Cells[i].Style.Borders.All = new PdfPen(PdfBrushes.Transparent);
                    if (i == 0)
                        row.Cells[i].Style.Borders.Left = new PdfPen(PdfBrushes.Black);
                    if (i == columns.Count - 1)
                        row.Cells[i].Style.Borders.Right = new PdfPen(PdfBrushes.Black);
                    if (columns[i].Type == Columns.Columns.ColumnType.FinalTorque ||
                        columns[i].Type == Columns.Columns.ColumnType.FinalAngle)
                        row.Cells[i].Style.Borders.Right = new PdfPen(PdfBrushes.Black);
                }
            }
            return grid;
        }
    }
}
