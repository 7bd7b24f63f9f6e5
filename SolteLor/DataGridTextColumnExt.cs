/*
 * A text column that is read-only by default and has write-only properties for header background
 * and tooltip, and for cell alignment and tooltip. Each setter stores its value and rebuilds the
 * whole header or cell Style from all stored values, so setting one property keeps the others.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace SolteLor
{
    public class DataGridTextColumnExt : DataGridTextColumn
    {
        Brush _headerBackground = Brushes.Transparent;
        string _headerToolTip;
        /// <summary>
        /// Left until CellTextAlignment is set.
        /// </summary>
        TextAlignment _cellTextAlignment;
        string _cellToolTip;

        public DataGridTextColumnExt()
        {
            IsReadOnly = true;
        }

        public Brush HeaderBackground
        {
            set
            {
                _headerBackground = value;
                SetHeaderStyle();
            }
        }

        public string HeaderToolTip
        {
            set
            {
                _headerToolTip = value;
                SetHeaderStyle();
            }
        }


        public TextAlignment CellTextAlignment
        {
            set
            {
                _cellTextAlignment = value;
                SetCellStyle();
            }
        }

        public string CellToolTip
        {
            set
            {
                _cellToolTip = value;
                SetCellStyle();
            }
        }

        private void SetCellStyle()
        {
            // A new Style replaces CellStyle on every call, so a cell style assigned to the column
            // any other way is lost.
            Style cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, _cellTextAlignment));
            cellStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, _cellToolTip));
            CellStyle = cellStyle;
        }

        private void SetHeaderStyle()
        {
            Style headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, _headerBackground));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.BorderBrushProperty, Brushes.LightGray));
            // Only the right border is drawn, giving thin light gray separators between headers.
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.BorderThicknessProperty, new Thickness(0, 0, 1, 0)));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.PaddingProperty, new Thickness(4, 0, 4, 0)));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.ToolTipProperty, _headerToolTip));
            HeaderStyle = headerStyle;
        }
    }
}
