using System;
using System.Reflection;
using System.Windows.Controls;
using static SolteLor.Helper.DataGridHelper;

namespace SolteLor.Helper
{
    /// <summary>
    /// Which layout state of a grid is kept in a settings property.
    /// </summary>
    public enum GridColumInfoType
    {
        DataGrid_Sort,
        DataGrid_Order,
        DataGrid_Visibility,
        Grid_ColumRowSizes
    }

    /// <summary>
    /// One registered grid: the element, the kind of state, and the settings property it is
    /// stored in (see DataGridHelper.AddInfo).
    /// </summary>
    internal class GridColumnInfo
    {
        internal Object element;
        internal GridColumInfoType type;
        internal Object storage;
        internal PropertyInfo propertyInfo;
        internal double sizeLimit;
        /// <summary>
        /// Sizes from XAML, taken before the stored sizes are applied; used by the splitter reset.
        /// </summary>
        internal string initialSizes;
    }

    /// <summary>
    /// Tag of the menu items DataGridHelper adds to a grid's context menu, so they can be found
    /// again and know their grid, column and option.
    /// </summary>
    public class MenuItemExt
    {
        internal DataGrid grid;
        internal DataGridColumn column;

        /// <summary>
        /// The option this single item stands for (ResetOrder, ResetSort, Visibility).
        /// </summary>
        public DataGridContextMenuOptions Option { get; set; }

        /// <summary>
        /// The options the whole menu was built with, used to rebuild it.
        /// </summary>
        public DataGridContextMenuOptions Options { get; set; }

        public MenuItemExt(DataGrid dataGrid, DataGridContextMenuOptions options)
        {
            grid = dataGrid;
            Options = options;
        }

        public MenuItemExt(DataGrid dataGrid, DataGridColumn dataGridColumn)
        {
            grid = dataGrid;
            column = dataGridColumn;
        }
    }
}
