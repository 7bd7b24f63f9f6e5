using Spire.Pdf.Grid;

namespace GuideMaster.PDF.Columns
{
    /// <summary>
    /// Public members of a column, as Column and all column classes provide them.
    /// </summary>
    public interface IColumn
    {
        bool IsVisible { get; set; }
        int Index { get; set; }
        int MaxChars { get; set; }
        int FixedWidth { get; set; }
        string Header { get; }
        string Value { get; }
        Columns.ColumnType Type { get; }

        void SetValue(PdfGridRow row, object obj);
        void SetValue(PdfGridRow row, object obj1, object obj2);
    }
}
