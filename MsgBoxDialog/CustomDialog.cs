/*
 * Shows a caller-supplied element that holds a DataGrid inside a modal OK/Cancel MsgBox, and
 * returns the row the user picked. Show binds the collection, preselects a row, hooks a row
 * double-click handler through a row style, and then blocks on box.Show. The handler records the
 * double-clicked row and closes the box with OK. The two static fields carry state between Show
 * and the handler, so a nested call would overwrite them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace MsgBoxDialog
{
    public static class CustomDialog
    {
        static MsgBox box = null;
        static object doubleClickItem = null;

        /// <summary>
        /// 外部から(セットしたいオブジェクト、セットしたいDataGrid名、DataGridの選択位置、データソース
        /// ダイヤログをモーダル表示するメソッド。
        /// </summary>
        /// <param name="frameworkElement">ダイヤログにセットしたいオブジェクト</param>
        /// <param name="dataGrid">セットしたいデータグリッド</param>
        /// <param name="selectedIndex">表示したときに選択しておきたい行のインデックス</param>
        /// <param name="observableCollection">ダイヤログにセットしたいDataGridのデータソース</param>
        /// <param name="element">out 何かしら選択したらデータソースのアイテムがセットされる</param>
        public static MessageBoxResult Show<T>(
            FrameworkElement frameworkElement, DataGrid dataGrid 
            ,int selectedIndex, ObservableCollection<T> observableCollection, out T element
        )
        {
            element = default;

            // Clear the row left over from an earlier call, so that call's double-click is not
            // returned for this one.
            doubleClickItem = null;

            Style rowStyle = new Style(typeof(DataGridRow));
            // Assigning RowStyle replaces any row style the grid already had.
            rowStyle.Setters.Add(new EventSetter(DataGridRow.MouseDoubleClickEvent, new MouseButtonEventHandler(DataGridRow_MouseDoubleClick)));
            dataGrid.RowStyle = rowStyle;

            box = new MsgBox(null, MessageBoxButton.OKCancel, MessageBoxImage.None) { Width = 500, Height = 400 };
            dataGrid.ItemsSource = observableCollection;
            dataGrid.SelectedIndex = selectedIndex;

            box.AddFrameworkElement(frameworkElement, null);

            MessageBoxResult result = box.Show();

            if ( result == MessageBoxResult.OK )
            {
                // A double-clicked row wins over SelectedItem. Pressing OK without a double-click
                // falls back to the selected row, and Cancel leaves element at default.
                if ( doubleClickItem is T clicked )
                {
                    element = clicked;
                }
                else if ( dataGrid.SelectedItem is T selected )
                {
                    element = selected;
                }
            }

            return result;
        }

        private static void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If sender is not a DataGridRow this stores null, and Show then falls back to the
            // grid's SelectedItem.
            doubleClickItem = (sender as DataGridRow)?.Item;
            box.Close(MessageBoxResult.OK);
        }
    }
}
