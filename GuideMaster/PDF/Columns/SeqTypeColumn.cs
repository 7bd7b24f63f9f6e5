/*
 * Shows a sequence element's type as localized text. It builds a temporary SequenceElement with
 * that type and ToolId 1000, then asks it for its type string in the PDF language.
 */
using Spire.Pdf.Grid;
using System;

namespace GuideMaster.PDF.Columns
{
    public class SeqTypeColumn : Column, IColumn
    {
        SequenceElementType sequenceElementType;

        public SeqTypeColumn(Columns.ColumnType type, String name)
            : base(type, name, maxChars: 12)
        {
        }

        public override void SetValue(PdfGridRow row, object obj, object a)
        {
            // obj must not be null, since GetType is called on it. Only a SequenceElementType
            // value is written, and the second argument is ignored.
            if (IsVisible && obj.GetType() == typeof(SequenceElementType))
            {
                sequenceElementType = (SequenceElementType)obj;
                row.Cells[Index].Value = this.GetValue();
            }
        }

        public override string GetValue()
        {
            return new SequenceElement()
            {
                ElementType = sequenceElementType,
                ToolId = 1000
            }.GetElementTypeString(Global.settings.Pdf.Language);
        }
    }
}
