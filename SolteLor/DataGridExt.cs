/*
 * Lets a plain left click on the already selected row clear the selection, and a click outside any
 * row clear it too, unless DeselectRow is false. The preview handler catches clicks on the
 * selected row before the cells consume them. The bubbling handler sees only clicks that the cells
 * leave unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


// https://stackoverflow.com/questions/4299833/deselect-a-row-in-a-wpf-datagrid

namespace SolteLor
{
    public class DataGridExt : DataGrid
    {
        public bool DeselectRow { get; set; } = true;

        public DataGridExt()
        {
            // A width of 1 keeps the row header nearly invisible.
            RowHeaderWidth = 1;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            MouseLeftButtonDown += DataGridExt_MouseLeftButtonDown;
            // Cells handle the bubbling mouse-down, so a click on the selected row is caught here.
            PreviewMouseLeftButtonDown += DataGridExt_PreviewMouseLeftButtonDown;
        }

        private void DataGridExt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With Ctrl or Shift the grid's own multi-selection handles the click.
            if (DeselectRow == false || Keyboard.Modifiers != ModifierKeys.None)
                return;

            // Walks up from the clicked element to its row; null when the click was not inside a
            // row.
            DataGridRow row = ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row != null && ItemContainerGenerator.IndexFromContainer(row) == SelectedIndex)
            {
                SelectedIndex = -1;
                // Marking the event handled keeps the cell from reselecting the row.
                e.Handled = true;
            }
        }

        private void DataGridExt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DeselectRow == false)
                return;

            DataGrid dataGrid = (DataGrid)sender;
            DataGridRow row = ItemsControl.ContainerFromElement(dataGrid, e.OriginalSource as DependencyObject) as DataGridRow;
            // A click on empty grid area clears the selection.
            if (row == null)
            {
                dataGrid.SelectedIndex = -1;
                return;
            }

            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            if (index == dataGrid.SelectedIndex)
            {
                dataGrid.SelectedIndex = -1;
            }
            else
            {
                dataGrid.SelectedIndex = index;
                dataGrid.Focus();
            }
        }
    }
}
