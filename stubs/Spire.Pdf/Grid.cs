// Replaces Spire.Pdf's grid (namespace Spire.Pdf.Grid: table with columns, rows, cells, spans,
// borders, padding and styles), which no package registry serves. Only the members GuideMaster's
// PDF code calls. The grid lays itself out when drawn: row heights from the wrapped cell texts,
// images and set heights, continuing on a new page when a row does not fit.
using Spire.Pdf.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Spire.Pdf.Grid
{
    /// <summary>
    /// A table drawn onto pages
    /// </summary>
    public class PdfGrid
    {
        private static PdfTrueTypeFont defaultFont;

        public PdfGridColumnCollection Columns { get; } = new PdfGridColumnCollection();
        public PdfGridRowCollection Rows { get; }
        public PdfGridStyle Style { get; } = new PdfGridStyle();

        public PdfGrid()
        {
            Rows = new PdfGridRowCollection(this);
        }

        /// <summary>
        /// Draws the rows from location downwards. A row that does not fit below the rows already on
        /// the page goes to a new page of the same size, at the top of its client area.
        /// </summary>
        /// <param name="page">Page to start on</param>
        /// <param name="location">Top left corner on the page's canvas</param>
        /// <returns>The last page drawn on and the grid's area there</returns>
        public PdfLayoutResult Draw(PdfPageBase page, PointF location)
        {
            float totalWidth = 0;
            for (int i = 0; i < Columns.Count; i++)
                totalWidth += Columns[i].Width;

            float top = location.Y;
            float y = top;
            foreach (PdfGridRow row in Rows)
            {
                var cells = LayoutRow(row);
                float height = row.Height;
                foreach (var cell in cells)
                    height = Math.Max(height, cell.ContentHeight);

                // A row taller than the whole client area is drawn all the same, at the top of a page.
                if (y + height > page.Canvas.ClientSize.Height && y > 0)
                {
                    page = page.Document.Pages.Add(page.Size, page.Margins);
                    top = y = 0;
                }
                foreach (var cell in cells)
                    DrawCell(page.Canvas, cell, new RectangleF(location.X + cell.X, y, cell.Width, height));
                y += height;
            }
            return new PdfLayoutResult(page, new RectangleF(location.X, top, totalWidth, y - top));
        }

        /// <summary>
        /// A cell as laid out in its row
        /// </summary>
        private class CellLayout
        {
            public PdfGridCell Cell;
            public float X;
            public float Width;
            public PdfTrueTypeFont Font;
            public List<string> Lines;
            public float ContentHeight;
        }

        /// <summary>
        /// Places the cells of a row: a cell spanning several columns covers its neighbours, whose
        /// own content is not drawn. Texts are wrapped to the cell width less padding.
        /// </summary>
        private List<CellLayout> LayoutRow(PdfGridRow row)
        {
            PdfPaddings padding = Style.CellPadding;
            var result = new List<CellLayout>();
            float x = 0;
            int i = 0;
            while (i < row.Cells.Count)
            {
                PdfGridCell cell = row.Cells[i];
                int span = Math.Min(Math.Max(cell.ColumnSpan, 1), row.Cells.Count - i);
                float width = 0;
                for (int k = i; k < i + span; k++)
                    width += Columns[k].Width;

                var layout = new CellLayout { Cell = cell, X = x, Width = width };
                if (cell.Value is PdfGridCellContentList contents)
                {
                    foreach (PdfGridCellContent content in contents.List)
                        layout.ContentHeight = Math.Max(layout.ContentHeight, content.ImageLocation.Y + content.ImageSize.Height);
                }
                else if (cell.Value != null)
                {
                    layout.Font = row.Style.Font ?? (defaultFont = defaultFont ?? new PdfTrueTypeFont("Arial", 10, false, false, true));
                    layout.Lines = TextDrawer.WrapLines(cell.Value.ToString(), layout.Font, width - padding.Left - padding.Right);
                    layout.ContentHeight = layout.Lines.Count * layout.Font.Height + padding.Top + padding.Bottom;
                }
                result.Add(layout);
                x += width;
                i += span;
            }
            return result;
        }

        /// <summary>
        /// Background, content, then the borders on the cell's edges
        /// </summary>
        private void DrawCell(PdfCanvas canvas, CellLayout layout, RectangleF rect)
        {
            PdfGridCell cell = layout.Cell;
            PdfGridCellStyle style = cell.Style;
            PdfPaddings padding = Style.CellPadding;
            if (style.BackgroundBrush != null)
                canvas.FillRectangle(style.BackgroundBrush, rect);

            if (cell.Value is PdfGridCellContentList contents)
            {
                foreach (PdfGridCellContent content in contents.List)
                {
                    if (content.Image != null)
                        canvas.DrawImage(content.Image, rect.X + content.ImageLocation.X, rect.Y + content.ImageLocation.Y,
                            content.ImageSize.Width, content.ImageSize.Height);
                }
            }
            else if (layout.Lines != null)
            {
                var inner = new RectangleF(rect.X + padding.Left, rect.Y + padding.Top,
                    rect.Width - padding.Left - padding.Right, rect.Height - padding.Top - padding.Bottom);
                canvas.DrawLines(layout.Lines, layout.Font, style.TextBrush ?? PdfBrushes.Black, inner, cell.StringFormat);
            }

            PdfBorders borders = style.Borders;
            if (borders.Left != null)
                canvas.DrawLine(borders.Left, rect.Left, rect.Top, rect.Left, rect.Bottom);
            if (borders.Right != null)
                canvas.DrawLine(borders.Right, rect.Right, rect.Top, rect.Right, rect.Bottom);
            if (borders.Top != null)
                canvas.DrawLine(borders.Top, rect.Left, rect.Top, rect.Right, rect.Top);
            if (borders.Bottom != null)
                canvas.DrawLine(borders.Bottom, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Style of the whole grid
    /// </summary>
    public class PdfGridStyle
    {
        /// <summary>Space between a cell's edges and its text, in points</summary>
        public PdfPaddings CellPadding { get; } = new PdfPaddings();
    }

    /// <summary>
    /// Space on the four sides, in points
    /// </summary>
    public class PdfPaddings
    {
        internal float Left { get; private set; }
        internal float Top { get; private set; }
        internal float Right { get; private set; }
        internal float Bottom { get; private set; }

        /// <summary>Sets all four sides</summary>
        public float All
        {
            set { Left = Top = Right = Bottom = value; }
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Columns of a grid
    /// </summary>
    public class PdfGridColumnCollection
    {
        private readonly List<PdfGridColumn> columns = new List<PdfGridColumn>();

        public int Count { get { return columns.Count; } }

        public PdfGridColumn this[int index] { get { return columns[index]; } }

        /// <summary>
        /// Adds the given number of columns
        /// </summary>
        public void Add(int count)
        {
            for (int i = 0; i < count; i++)
                columns.Add(new PdfGridColumn());
        }
    }

    public class PdfGridColumn
    {
        /// <summary>Width in points</summary>
        public float Width { get; set; }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Rows of a grid
    /// </summary>
    public class PdfGridRowCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid grid;
        private readonly List<PdfGridRow> rows = new List<PdfGridRow>();

        internal PdfGridRowCollection(PdfGrid grid)
        {
            this.grid = grid;
        }

        public int Count { get { return rows.Count; } }

        /// <summary>
        /// Adds a row with one cell per column
        /// </summary>
        public PdfGridRow Add()
        {
            var row = new PdfGridRow(grid.Columns.Count);
            rows.Add(row);
            return row;
        }

        public void RemoveRange(int index, int count)
        {
            rows.RemoveRange(index, count);
        }

        public void Clear()
        {
            rows.Clear();
        }

        public IEnumerator<PdfGridRow> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A row of a grid
    /// </summary>
    public class PdfGridRow
    {
        internal PdfGridRow(int cellCount)
        {
            Cells = new PdfGridCellCollection(cellCount);
        }

        public PdfGridRowStyle Style { get; } = new PdfGridRowStyle();
        /// <summary>Least height in points; the content may make the row higher</summary>
        public float Height { get; set; }
        public PdfGridCellCollection Cells { get; }
    }

    public class PdfGridRowStyle
    {
        /// <summary>Font of the row's texts</summary>
        public PdfTrueTypeFont Font { get; set; }
    }

    /// <summary>
    /// Cells of a row, one per column
    /// </summary>
    public class PdfGridCellCollection : IEnumerable<PdfGridCell>
    {
        private readonly List<PdfGridCell> cells = new List<PdfGridCell>();

        internal PdfGridCellCollection(int count)
        {
            for (int i = 0; i < count; i++)
                cells.Add(new PdfGridCell());
        }

        public int Count { get { return cells.Count; } }

        public PdfGridCell this[int index] { get { return cells[index]; } }

        public IEnumerator<PdfGridCell> GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// A cell: a text (any value is shown as its string) or a PdfGridCellContentList of images
    /// </summary>
    public class PdfGridCell
    {
        public object Value { get; set; }
        /// <summary>Alignment of the text inside the cell less padding; default left, top</summary>
        public PdfStringFormat StringFormat { get; set; }
        /// <summary>Number of columns the cell covers</summary>
        public int ColumnSpan { get; set; } = 1;
        public PdfGridCellStyle Style { get; } = new PdfGridCellStyle();
    }

    public class PdfGridCellStyle
    {
        /// <summary>Lines on the cell's edges; by default black, 1 point</summary>
        public PdfBorders Borders { get; set; } = new PdfBorders();
        /// <summary>Text colour; default black</summary>
        public PdfBrush TextBrush { get; set; }
        /// <summary>Fill of the cell; default none</summary>
        public PdfBrush BackgroundBrush { get; set; }
    }

    /// <summary>
    /// Pens of the four edges of a cell
    /// </summary>
    public class PdfBorders
    {
        private static readonly PdfPen defaultPen = new PdfPen(PdfBrushes.Black);

        public PdfPen Left { get; set; } = defaultPen;
        public PdfPen Right { get; set; } = defaultPen;
        internal PdfPen Top { get; private set; } = defaultPen;
        internal PdfPen Bottom { get; private set; } = defaultPen;

        /// <summary>Sets all four edges</summary>
        public PdfPen All
        {
            set { Left = Right = Top = Bottom = value; }
        }
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Contents of a cell other than text
    /// </summary>
    public class PdfGridCellContentList
    {
        public List<PdfGridCellContent> List { get; } = new List<PdfGridCellContent>();
    }

    /// <summary>
    /// An image in a cell
    /// </summary>
    public class PdfGridCellContent
    {
        public PdfImage Image { get; set; }
        /// <summary>Drawn size in points</summary>
        public SizeF ImageSize { get; set; }
        /// <summary>Top left corner relative to the cell's top left corner</summary>
        public PointF ImageLocation { get; set; }
    }
}
