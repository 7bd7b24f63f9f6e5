/*
 * Saves and restores each user's layout of WPF DataGrids and Grids in string properties of a
 * settings object, which it reads and writes by reflection, and builds a column context menu for
 * DataGrids. Each Add…Info call resolves a named property on Storage, applies its stored text to
 * the control at once and records the pairing in a static list. UpdateInfos later walks that list
 * and writes each control's current state back into the same properties. Sort state is kept as
 * "property,direction", column order as comma-separated DisplayIndex values, visibility as
 * comma-separated 1/0 flags, and Grid sizes as a "c…" section and an "r…" section joined by ':'.
 * Context-menu entries carry a MenuItemExt tag so that a later rebuild can find and replace them.
 */
using AlredorBasics;
using MyDebug;
using SolteLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace SolteLor.Helper
{
    public static class DataGridHelper
    {
        // Die einzelnen DataGrid-Einstellungen werden im Global.setting-Element gespeichert
        // deshalb muss im Global das DataGridHelper-Storage-Attribut gesetzt werden
        public static Object Storage { get; set; }
        /// <summary>
        /// Each Add method applies the stored value at once and registers the element for
        /// UpdateInfos. Calling one twice for the same element registers it twice, and UpdateInfos
        /// then writes the property twice.
        /// </summary>
        public static void AddSortInfo(this DataGrid dataGrid, string propertyName) => AddInfo(dataGrid, GridColumInfoType.DataGrid_Sort, propertyName);
        /// <summary>
        /// sizeLimit protects small fixed sizes: an absolute column width or row height below it is
        /// never overwritten on restore. With the default 0 every size is restored.
        /// </summary>
        public static void AddColumnRowInfo(this Grid grid, string propertyName, double sizeLimit = 0) => AddInfo(grid, GridColumInfoType.Grid_ColumRowSizes, propertyName, sizeLimit);
        public static void AddOrderInfo(this DataGrid dataGrid, string propertyName) => AddInfo(dataGrid, GridColumInfoType.DataGrid_Order, propertyName);
        public static void AddVisibilityInfo(this DataGrid dataGrid, string propertyName) => AddInfo(dataGrid, GridColumInfoType.DataGrid_Visibility, propertyName);

        /// <summary>
        /// The element is cast to DataGrid or Grid according to type, so passing a Grid with a
        /// DataGrid type throws InvalidCastException.
        /// </summary>
        private static void AddInfo(Object element, GridColumInfoType type, string propertyName, double sizeLimit = 0)
        {
            Object userSettings = Storage ?? throw new Exception("GridHelper.Storage nicht gesetzt - muss auf Global.settings gesetzt werden");
            GridColumnInfo gridColumnInfo = new GridColumnInfo
            {
                element = element,
                type = type,
                storage = userSettings,
                propertyInfo = userSettings.GetType().GetProperty(propertyName),
                sizeLimit = sizeLimit
            };
            // GetProperty returns null for an unknown or non-public name, so a misspelled
            // propertyName fails here on first use rather than silently.
            if (gridColumnInfo.propertyInfo == null)
                throw new Exception($"Property '{propertyName}' ist in {userSettings} nicht enthalten");

            // The property must be a string. A null or empty value leaves order, visibility and
            // sizes unchanged, but SetSortInfo treats it as "no sort" and clears every column's
            // sort arrow.
            string storedInfo = (string)gridColumnInfo.propertyInfo.GetValue(userSettings);

            switch (type)
            {
                case GridColumInfoType.DataGrid_Sort:
                    SetSortInfo((DataGrid)element, storedInfo);
                    break;

                case GridColumInfoType.DataGrid_Order:
                    SetColumnOrder((DataGrid)element, storedInfo);
                    break;

                case GridColumInfoType.DataGrid_Visibility:
                    SetColumnVisibility((DataGrid)element, storedInfo);
                    break;

                case GridColumInfoType.Grid_ColumRowSizes:
                    SetContextMenuToAllGridSplitters((Grid)element);
                    // The current sizes are captured before the stored ones are applied. The
                    // splitter menu's reset can then return to the layout the grid had when it was
                    // registered.
                    gridColumnInfo.initialSizes = GetColumRowSizes((Grid)element);
                    SetColumRowSizes((Grid)element, storedInfo);
                    break;
            }
            // The entry is registered only after the restore succeeds. If the stored text makes
            // int.Parse throw, the element is never tracked.
            gridColumnInfoList.Add(gridColumnInfo);
        }

        /// <summary>
        /// Static and never cleared, so every registered control stays referenced for the life of
        /// the process.
        /// </summary>
        private static List<GridColumnInfo> gridColumnInfoList = new List<GridColumnInfo>();

        /// <summary>
        /// UpdateInfos only sets the properties in memory. Because entries are processed in
        /// registration order, a property registered twice ends up with the later entry's value.
        /// </summary>
        public static void UpdateInfos()
        {
            foreach (GridColumnInfo info in gridColumnInfoList)
            {
                var value = "";
                switch (info.type)
                {
                    case GridColumInfoType.DataGrid_Sort:
                        value = GetSortInfo(((DataGrid)info.element));
                        break;

                    case GridColumInfoType.DataGrid_Order:
                        value = GetColumnOrderString((DataGrid)info.element);
                        break;

                    case GridColumInfoType.DataGrid_Visibility:
                        value = GetColumnVisibility((DataGrid)info.element);
                        break;

                    case GridColumInfoType.Grid_ColumRowSizes:
                        value = GetColumRowSizes((Grid)info.element);
                        break;
                }
                // Even when type matched no case, an empty string is written rather than the old
                // value being kept.
                info.propertyInfo.SetValue(info.storage, value);
            }
        }

        /// <summary>
        /// Restores a single-column sort on the grid's items view; any existing sort descriptions
        /// are discarded first.
        /// </summary>
        private static void SortColumn(this DataGrid dataGrid, string propertyName, ListSortDirection sortDirection)
        {
            MyDbg.WriteLine($"SortColumn({propertyName}, {sortDirection})");
            var sort = new SortDescription(propertyName, sortDirection);
            dataGrid.Items.SortDescriptions.Clear();
            dataGrid.Items.SortDescriptions.Add(sort);
            // Refresh re-applies the view so that the new sort description takes effect on the
            // displayed rows.
            dataGrid.Items.Refresh();
        }


        #region CONTEXTMENU_2022
        /// <summary>
        /// These are bit flags. All sets the eight low bits, so it includes every real option. The
        /// alias names only combine the three real flags; FixedColumns, for example, omits
        /// ResetOrder.
        /// </summary>
        [Flags] public enum DataGridContextMenuOptions { ResetOrder = 0x1, ResetSort = 0x2, Visibility = 0x4, All = 0xFF,
            // names used by the callers for the column options above
            ContextMenuAll = All, Full = All, ColumnControl = ResetOrder | ResetSort | Visibility, FixedColumns = ResetSort | Visibility,
            HideFilterRows = ColumnControl, Elements_Controller = ColumnControl, CopyDelete_NegLogic = ColumnControl };

        /// <summary>
        /// Erzeugt ein DataGrid-Kontextmenu, originales ContextMenu wird überschrieben
        /// </summary>
        /// <param name="dataGrid">DataGrid</param>
        /// <param name="options"> Options can be specified by using a bitmask</param>
        public static void AddMyContextMenu(this DataGrid dataGrid, DataGridContextMenuOptions options = DataGridContextMenuOptions.All)
        {
            // The method can be called again on the same grid. Entries it added earlier are found
            // by their MenuItemExt tag and removed, while other items in an existing menu are
            // kept.
            MyDbg.WriteLine($"CM CM CM CM CM CM CM AddMyContextMenu({dataGrid.Name}, {options})");
            ContextMenu cm;
            MenuItem item;

            // In vorhandenes ContextMenu hier zeitweise eigene MenuItems markieren!
            if (dataGrid.ContextMenu != null)
            {
                cm = dataGrid.ContextMenu;
                List<object> itemList = new List<object>();         // wegen foreach is hier eine Kopie der Itemliste nötig
                foreach (var item1 in cm.Items)
                {
                    itemList.Add(item1);
                }
                foreach (var item2 in itemList)
                {
                    item = item2 as MenuItem;
                    // A MenuItem and a Separator are checked separately, so both the tagged
                    // entries and the tagged divider from an earlier call are removed.
                    if (item != null && item.Tag is MenuItemExt) cm.Items.Remove(item2);
                    Separator sep = item2 as Separator;
                    if (sep != null && sep.Tag is MenuItemExt) cm.Items.Remove(item2);
                }
                // The tagged separator divides foreign items from the new block, so it is added
                // only when foreign items remain.
                if (cm.Items.Count > 0)
                {
                    Separator sep = new Separator();
                    sep.Tag = new MenuItemExt(dataGrid, options);
                    cm.Items.Add(sep);
                }
            }
            else
            {
                cm = new ContextMenu();
            }

            // Removing the handler before adding it keeps exactly one subscription, however often
            // the menu is rebuilt.
            dataGrid.ContextMenuOpening -= Cm_ContextMenuOpening;
            dataGrid.ContextMenuOpening += Cm_ContextMenuOpening;

            // The reset entries also depend on the grid's own permissions. With CanUserSortColumns
            // false, for example, no ResetSort entry appears even if the option is requested.
            bool showResetOrder = options.HasFlag(DataGridContextMenuOptions.ResetOrder) && dataGrid.CanUserReorderColumns;
            bool showResetSort = options.HasFlag(DataGridContextMenuOptions.ResetSort) && dataGrid.CanUserSortColumns;
            bool showVisibility = options.HasFlag(DataGridContextMenuOptions.Visibility);

            if (showResetOrder || showResetSort || showVisibility)
            {
                item = new MenuItem();
                item.Tag = new MenuItemExt(dataGrid, options);
                item.Header = Misc.GetLoc("GridOptions_ColumnOptions");
                item.FontWeight = FontWeights.Bold;
                // The header item works as a bold title: IsHitTestVisible false keeps it from
                // being clicked or highlighted.
                item.IsHitTestVisible = false;
                cm.Items.Add(item);
            }

            if (showResetOrder)       // ResetOrder
            {
                item = new MenuItem();
                item.Header = Misc.GetLoc("GridOptions_ResetOrder");
                item.Tag = new MenuItemExt(dataGrid, options) { Option = DataGridContextMenuOptions.ResetOrder };
                item.Click += ResetColumnOrder_Handler;
                cm.Items.Add(item);
            }
            if (showResetSort)       // ResetSort
            {
                item = new MenuItem();
                item.Header = Misc.GetLoc("GridOptions_ResetSort");
                item.Tag = new MenuItemExt(dataGrid, options) { Option = DataGridContextMenuOptions.ResetSort };
                item.Click += ResetColumnSort_Handler;
                cm.Items.Add(item);
            }
            if (showVisibility)       // Visibility
            {
                MenuItem itemVisibility = new MenuItem();
                itemVisibility.Header = Misc.GetLoc("GridOptions_Visibility");
                itemVisibility.Tag = new MenuItemExt(dataGrid, options);
                cm.Items.Add(itemVisibility);

                // order[k] is the display position of column k.
                int[] order = GetColumnOrderArray(dataGrid);
                for (int i = 0; i < order.Length; i++)
                {
                    // For display position i, the loop finds the column j that shows there.
                    // Example: order [2,0,1] gives i=0→j=1, i=1→j=2 and i=2→j=0. If no column
                    // holds position i (for instance while DisplayIndex is -1), it falls back to
                    // column i.
                    int j = Array.IndexOf(order, i);
                    if (j < 0) j = i;
                    DataGridColumn column = dataGrid.Columns[j];
                    // Only columns with a string header are listed, and headers for which Left(1)
                    // is "_" are left out of the menu.
                    if (column.Header != null && column.Header.GetType() == typeof(string) && ((string)column.Header).Left(1) != "_")
                    {
                        item = new MenuItem();
                        item.IsCheckable = true;
                        item.IsChecked = column.Visibility == Visibility.Visible;
                        // Keeping the menu open lets several columns be toggled in one visit.
                        item.StaysOpenOnClick = true;
                        item.Header = column.Header;
                        // The column itself is kept in the tag so that ShowHideColumn_Handler
                        // knows which column to change.
                        item.Tag = new MenuItemExt(dataGrid, column) { Option = DataGridContextMenuOptions.Visibility };
                        item.Click += ShowHideColumn_Handler;
                        if (column.HeaderStyle != null)
                        {
                            // extra info from colum.HeaderStyle in Menu
                            var headerInfo = GetProperty(column.HeaderStyle.Setters, "ToolTip") as string;
                            // A ToolTip setter in the header style is shown in parentheses after
                            // the name, unless it equals the header text.
                            if (headerInfo != null && headerInfo != ((string)column.Header))
                                item.Header = item.Header?.ToString() + " (" + headerInfo + ")";

                            // A Background setter in the header style is copied so that the menu
                            // entry matches the column header's colour.
                            Brush headerBackground = GetProperty(column.HeaderStyle.Setters, "Background") as Brush;
                            if (headerBackground != null) item.Background = headerBackground;
                        }

                        itemVisibility.Items.Add(item);
                    }
                }
            }
            // Assigning the menu also covers the case where a new menu was created; for an
            // existing menu it is the same object.
            dataGrid.ContextMenu = cm;
        }

        /// <summary>
        /// This runs on every opening, so the enabled state of the reset entries always reflects
        /// the grid's state at that moment.
        /// </summary>
        private static void Cm_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            UpdateContextItems(sender as DataGrid);
        }

        /// <summary>
        /// It requires dataGrid.ContextMenu to be set. Only top-level items are visited, which is
        /// where the reset entries are placed.
        /// </summary>
        public static void UpdateContextItems(this DataGrid dataGrid)
        {
            foreach (var item0 in dataGrid.ContextMenu.Items)
            {
                var item = item0 as MenuItem;
                if (item != null)
                {
                    var itemExt = item.Tag as MenuItemExt;
                    if (itemExt != null)
                    {
                        // Reset Sort is enabled only while some column shows a sort direction, and
                        // Reset Order only while some column is out of place.
                        if (itemExt.Option == DataGridContextMenuOptions.ResetSort) item.IsEnabled = itemExt.grid.IsColumnSorted();
                        if (itemExt.Option == DataGridContextMenuOptions.ResetOrder) item.IsEnabled = itemExt.grid.AreColumnsReordered();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the first Setter whose DependencyProperty name equals property, or
        /// null if none matches.
        /// </summary>
        private static Object GetProperty(SetterBaseCollection collection, string property)
        {
            Object value = null;
            // The foreach casts each SetterBase to Setter, so a style holding an EventSetter or
            // another SetterBase type throws here.
            foreach (Setter setter in collection)
            {
                if (setter.Property.ToString() == property)
                {
                    value = setter.Value;
                    break;
                }
            }
            return value;
        }

        private static void ShowHideColumn_Handler(object sender, RoutedEventArgs e)
        {
            // A checkable item has already flipped IsChecked before Click fires, so the handler
            // reads the new state. Collapsed, not Hidden, removes the column's space.
            var item = (MenuItem)sender;
            MyDbg.WriteLine($"ShowHideColumn_Handler");
            ((MenuItemExt)item.Tag).column.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void ResetColumnOrder_Handler(object sender, RoutedEventArgs e)
        {
            MenuItemExt mie = (MenuItemExt)((MenuItem)sender).Tag;
            DataGrid dataGrid = mie.grid;
            ResetColumnOrder(dataGrid);
            // After the reset the menu is rebuilt, so the visibility submenu lists columns in the
            // restored order.
            dataGrid.AddMyContextMenu(mie.Options);
        }

        private static void ResetColumnSort_Handler(object sender, RoutedEventArgs e)
        {
            MenuItemExt mie = (MenuItemExt)((MenuItem)sender).Tag;
            ResetColumnSort(mie.grid);
        }

        public static void ResetColumnOrder(this DataGrid dataGrid)
        {
            // Assigning DisplayIndex = i in ascending order leaves each column at its position in
            // Columns.
            for (int i = 0; i < dataGrid.Columns.Count; i++) dataGrid.Columns[i].DisplayIndex = i;
        }

        #endregion

        /// <summary>
        /// The array index is the column's index in Columns, and the value is its display position.
        /// </summary>
        public static int[] GetColumnOrderArray(this DataGrid dataGrid)
        {
            int count = dataGrid.Columns.Count;
            var order = new int[count];
            for (int i = 0; i < count; i++) order[i] = dataGrid.Columns[i].DisplayIndex;
            return order;
        }

        public static bool AreColumnsReordered(this DataGrid dataGrid)
        {
            int[] order = GetColumnOrderArray(dataGrid);
            bool reordered = false;
            // sieht so aus, als würde bei der Iinitialisierung (nur in LineControl) DisplayIndex auf -1 gesetzt
            if (order.Length > 0 && order[0] == -1) return false;
            // Order counts as changed when any column's display position differs from its index.
            // Example: [0,2,1] returns true.
            for (int i = 0; i < order.Length; i++)
            {
                if (order[i] != i)
                {
                    reordered = true;
                    break;
                }
            }
            return reordered;
        }

        // gibt einen kommaseparierten String der DisplayIndex-Werten zurück
        private static string GetColumnOrderString(this DataGrid dataGrid) => string.Join(',', GetColumnOrderArray(dataGrid));

        // verarbeitet einen kommaseparierten String der DisplayIndex-Werten
        private static void SetColumnOrder(this DataGrid dataGrid, string pack)
        {
            // With nothing stored, the order from the grid's definition is kept.
            if (string.IsNullOrEmpty(pack)) return;
            string[] order = pack.Split(',');
            int count = dataGrid.Columns.Count;
            // When the column count has changed since the text was saved, the whole stored order
            // is ignored instead of being partly applied.
            if (count != order.Length)
            {
                MyDbg.WriteLine($"SetColumnOrder() count mismatch: {count} != {order.Length}");
                return;
            }
            for (int i = 0; i < count; i++)
            {
                // int.Parse throws on a non-numeric entry, and AddInfo passes that exception on to
                // its caller.
                int order_i = int.Parse(order[i]);
                // A stored -1 puts the column back at its own index.
                dataGrid.Columns[i].DisplayIndex = (order_i >= 0) ? order_i : i;
            }
        }

        /// <summary>
        /// Builds one flag per column in Columns order. Example: three columns with the middle one
        /// collapsed give "1,0,1".
        /// </summary>
        private static string GetColumnVisibility(this DataGrid dataGrid)
        {
            int count = dataGrid.Columns.Count;
            string visible = "";
            for (int i = 0; i < count; i++) visible += (dataGrid.Columns[i].Visibility == Visibility.Visible) ? "1," : "0,";
            // Left(visible.Length - 1) cuts off the trailing comma added by the loop.
            return visible.Left(visible.Length - 1);
        }

        /// <summary>
        /// Any flag other than "1" collapses the column, so a column that was Hidden when saved
        /// comes back Collapsed.
        /// </summary>
        private static void SetColumnVisibility(this DataGrid dataGrid, string visible)
        {
            if (visible == null) return;
            string[] vis = visible.Split(',');
            int count = dataGrid.Columns.Count;
            if (count != vis.Length)
            {
                MyDbg.WriteLine($"SetColumnVisibility() count mismatch: {count} != {vis.Length}");
                return;
            }
            for (int i = 0; i < count; i++) dataGrid.Columns[i].Visibility = (vis[i] == "1") ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One menu instance is shared by all GridSplitters that are direct children of the grid.
        /// Splitters nested deeper get no menu.
        /// </summary>
        private static void SetContextMenuToAllGridSplitters(this Grid grid)
        {
            var contextMenu = new ContextMenu();
            var menuItem = new MenuItem
            {
                Header = Misc.GetLoc("Helper_ResetAllMovers")
            };
            menuItem.Click += ResetColumRowSizes;
            contextMenu.Items.Add(menuItem);

            foreach (var child in grid.Children)
            {
                var gridSplitter = child as GridSplitter;
                if (gridSplitter != null) gridSplitter.ContextMenu = contextMenu;
            }
        }

        private static void ResetColumRowSizes(object sender, RoutedEventArgs e)
        {
            // Because the menu is shared, PlacementTarget is what tells which splitter, and
            // through its Parent which grid, the menu was opened on.
            var gridSplitter = (((ContextMenu)((MenuItem)sender).Parent).PlacementTarget as GridSplitter);
            var grid = gridSplitter.Parent as Grid;
            // The grid's registered entry provides both the sizes captured at registration and its
            // sizeLimit, so the reset follows the same rule as the restore.
            GridColumnInfo gridColumnInfo = gridColumnInfoList.FirstOrDefault(g => g.element.Equals(grid));
            SetColumRowSizes(grid, gridColumnInfo.initialSizes, gridColumnInfo.sizeLimit);
        }

        /// <summary>
        /// GridLength.ToString gives texts such as "Auto", "*", "2*" or "150", and SetColumRowSizes
        /// turns them back through GridLengthConverter.
        /// </summary>
        public static string GetColumRowSizes(this Grid grid)
        {
            if (grid == null) return "";
            TextEnumeration colWidths = new TextEnumeration(TextEnumeration.Format.CommaOrSemicolon);
            if (grid.ColumnDefinitions != null)
                foreach (ColumnDefinition columnDefinition in grid.ColumnDefinitions) colWidths.Add(columnDefinition.Width.ToString());
            TextEnumeration rowHeights = new TextEnumeration(TextEnumeration.Format.CommaOrSemicolon);
            if (grid.RowDefinitions != null)
                foreach (RowDefinition rowDefinition in grid.RowDefinitions) rowHeights.Add(rowDefinition.Height.ToString());
            // The leading 'c' and 'r' let SetColumRowSizes recognise each section, whatever its
            // position after splitting on ':'.
            return $"c{colWidths}:r{rowHeights}";
        }

        public static void SetColumRowSizes(this Grid grid, string info, double sizeLimit = 0)
        {
            if (string.IsNullOrEmpty(info)) return;
            // Sections starting with neither 'c' nor 'r' are ignored.
            string[] split1 = info.Split(':');
            foreach (string section in split1)
            {
                if (section.Length > 0 && section[0] == 'c')
                {
                    // The count must match the grid's definitions exactly, otherwise the whole
                    // section is skipped. This avoids applying sizes to the wrong columns after
                    // the layout has changed.
                    string[] columnDefinitions = section[1..].Split(";");
                    if (grid.ColumnDefinitions != null && columnDefinitions.Length == grid.ColumnDefinitions.Count)
                    {
                        for (int c = 0; c < columnDefinitions.Length; c++)
                        {
                            ColumnDefinition columnDefinition = grid.ColumnDefinitions[c];
                            // An absolute width below sizeLimit is skipped, while star and Auto
                            // widths are always restored. Example: with sizeLimit 50, a 30px
                            // column keeps 30px and an 80px column takes the stored value.
                            if (columnDefinition.Width.IsAbsolute && !(columnDefinition.Width.IsAbsolute && columnDefinition.Width.Value >= sizeLimit)) continue;
                            columnDefinition.Width = ParseGridLength(columnDefinitions[c]);
                        }
                    }
                }
                if (section.Length > 0 && section[0] == 'r')
                {
                    string[] rowDefinitions = section[1..].Split(";");
                    if (grid.RowDefinitions != null && rowDefinitions.Length == grid.RowDefinitions.Count)
                    {
                        for (int r = 0; r < rowDefinitions.Length; r++)
                        {
                            RowDefinition rowDefinition = grid.RowDefinitions[r];
                            // Rows follow the same sizeLimit rule as columns.
                            if (rowDefinition.Height.IsAbsolute && !(rowDefinition.Height.IsAbsolute && rowDefinition.Height.Value >= sizeLimit)) continue;
                            rowDefinition.Height = ParseGridLength(rowDefinitions[r]);
                        }
                    }
                }
            }
        }

        private static GridLength ParseGridLength(string s)
        {
            GridLengthConverter gridLengthConverter = new GridLengthConverter();
            try
            {
                // The invariant culture makes a text such as "1.5*" parse the same way whatever
                // the user's number format.
                return (GridLength)gridLengthConverter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, s);
            }
            catch (Exception)
            {
                // Unreadable text does not throw; it becomes 0 pixels, so that column or row gets
                // no space.
                return new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Liefert einen sortierbaren String, der die Spalte und die Sortierrichtung angibt.
        /// </summary>
        private static string GetSortInfo(this DataGrid dataGrid)
        {
            // Returns the first column that has both a sort property and a direction, for example
            // "Name,Descending". Further sorted columns are not recorded.
            if (dataGrid == null || dataGrid.Items == null || dataGrid.Columns == null) return "";
            foreach (var column in dataGrid.Columns)
            {
                string columnSortProperty = column.GetSortProperty();
                // A column without a SortMemberPath or a text binding cannot be recorded, even
                // when it shows a sort arrow.
                if (!string.IsNullOrEmpty(columnSortProperty) && column.SortDirection != null)
                    return $"{columnSortProperty},{column.SortDirection}";
            }
            return "";
        }

        /// <summary>
        /// Prüft, ob irgendeine der Spalte sortiert wurde
        /// </summary>
        public static bool IsColumnSorted(this DataGrid dataGrid) => !string.IsNullOrEmpty(GetSortInfo(dataGrid));

        /// <summary>
        /// Verarbeitet einen sortierbaren String, der die Spalte und die Sortierrichtung angibt.
        /// </summary>
        private static void SetSortInfo(this DataGrid dataGrid, string info)
        {
            // A null or empty info clears every sort arrow, so empty settings make the grid show
            // no sort.
            if (dataGrid == null || dataGrid.Items == null || dataGrid.Columns == null) return;

            if (string.IsNullOrEmpty(info))
            {
                foreach (var column in dataGrid.Columns) column.SortDirection = null;
                return;
            }
            string[] sortInfo = info.Split(',');
            // Text that does not split into exactly two parts is ignored and leaves the current
            // arrows untouched.
            if (sortInfo.Length != 2) return;

            string property = sortInfo[0];
            // A direction that the parser cannot read leaves the current arrows untouched.
            ListSortDirection? sortDirection = Parser.ParseListSortDirection(sortInfo[1]);
            if (sortDirection == null) return;

            foreach (var column in dataGrid.Columns)
            {
                string columnProperty = column.GetSortProperty();
                // The arrow is set only on the column whose sort property matches and is cleared
                // on all others.
                column.SortDirection = (columnProperty == property) ? sortDirection : null;
            }
            // SortDirection only draws the header arrow; the item order itself comes from the sort
            // description applied here.
            dataGrid.SortColumn(property, (ListSortDirection)sortDirection);
        }

        /// <summary>
        /// setzt den Sortiermode der Spalten auf rückgängig und leert die Sortiererei im ViewModel
        /// </summary>
        public static void ResetColumnSort(this DataGrid dataGrid)
        {
            // DataGrid Collection "COpy" kann so ganz anders aussehen als der Collection Viewer!
            ICollectionView dataView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            // The sort descriptions of the source's default view are cleared first, then every
            // column's arrow is removed, so both the row order and the headers are reset.
            dataView?.SortDescriptions.Clear();
            dataGrid.Columns.ForEach(column => column.SortDirection = null);
        }

        /// <summary>
        /// Prefers SortMemberPath. Only when it is null does it fall back to the binding path of a
        /// DataGridTextColumn; otherwise it returns "".
        /// </summary>
        private static string GetSortProperty(this DataGridColumn column)
        {
            string property = "";
            if (column.SortMemberPath != null)
                property = column.SortMemberPath;
            else
            {
                var textColumn = column as DataGridTextColumn;
                if (textColumn != null)
                    property = ((Binding)textColumn.Binding).Path.Path;
            }
            return property;
        }

        /// <summary>
        /// Zuweisung des DataGrid.ItemsSource mit vorübergehender Stilllegung des event handlers.
        /// </summary>
        public static void SetItemsSource(this DataGrid dataGrid, IEnumerable source, SelectedCellsChangedEventHandler handler = null)
        {
            // While the handler is detached, the swap and the selection reset below cannot raise
            // SelectedCellsChanged in it.
            if (handler != null) dataGrid.SelectedCellsChanged -= handler;
            // The sort is read before the source changes, because the new source brings a view
            // without the old sort. It is re-applied after the swap.
            string sortInfo = dataGrid.GetSortInfo();
            // Setting null first makes the grid rebind even when the same collection instance is
            // passed again.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = source;
            // Index -1 clears the selection, so no row is selected in the new data.
            dataGrid.SelectedIndex = -1;
            dataGrid.SetSortInfo(sortInfo);
            if (handler != null) dataGrid.SelectedCellsChanged += handler;
        }
    }
}
