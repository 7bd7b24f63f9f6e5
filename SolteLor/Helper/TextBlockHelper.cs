/*
 * Extension that turns a TextBlock into a small menu button. It builds a context menu with a bold
 * title that cannot be clicked and one entry for each non-null action, and it opens that menu on a
 * left click as well as the usual right click. The three actions are bundled in one TextBlockExt
 * object, stored on the menu, on the text block and on each entry. Each click handler reads its
 * action back from the clicked entry's Tag. Labels come from Misc.GetLoc, with the menu name
 * appended.
 */
using System;
using System.Windows.Media;
using MyDebug;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteLor.Helper
{
    class TextBlockExt // to have the complete information on one object
    {
        internal Action columnControl = null;
        internal Action export = null;
        internal Action import = null;
    }

    public static class TextBlockHelper
    {
        public static void AddMyContextMenu(this TextBlock textBlock, string menuName, System.Action columnControl, System.Action export, System.Action import)
        {
            MenuItem menuItem;

            ContextMenu contextMenu = new ContextMenu();

            TextBlockExt tbx = new TextBlockExt() { columnControl = columnControl, export = export, import = import };
            contextMenu.Tag = tbx; // the actions
            textBlock.Tag = tbx; // to be able to add or remove tem seperatly

            menuItem = new MenuItem();
            menuItem.Header = Misc.GetLoc("TextBlockHelper_Title")+" – "+menuName;
            menuItem.FontWeight = FontWeights.Bold;
            // The title is not hit-testable, so it cannot be clicked or highlighted; the extra
            // bottom padding of 10 sets it apart from the entries below.
            menuItem.IsHitTestVisible = false;
            menuItem.Padding = new Thickness(4,4,4,10);
            contextMenu.Items.Add(menuItem);

            if (columnControl != null)
            {
                menuItem = new MenuItem();
                menuItem.Tag = tbx;
                // Unlike the export and import entries, this label has no menu name appended.
                menuItem.Header = Misc.GetLoc("TextBlockHelper_ColumnText");
                menuItem.Click += ColumnControl_Click;
                menuItem.Padding = new Thickness(4);
                contextMenu.Items.Add(menuItem);
            }

            if (export != null)
            {
                menuItem = new MenuItem();
                menuItem.Tag = tbx;
                menuItem.Header = Misc.GetLoc("TextBlockHelper_ExportText") + " " + menuName;
                menuItem.Foreground = System.Windows.Media.Brushes.DarkBlue;
                menuItem.Click += Export_Click;
                menuItem.Padding = new Thickness(4);
                contextMenu.Items.Add(menuItem);
            }


            if (import != null)
            {
                menuItem = new MenuItem();
                menuItem.Tag = tbx;
                menuItem.Header = Misc.GetLoc("TextBlockHelper_ImportText") + " " + menuName;
                menuItem.Foreground = System.Windows.Media.Brushes.DarkBlue;
                menuItem.Click += Import_Click;
                menuItem.Padding = new Thickness(4);
                contextMenu.Items.Add(menuItem);
            }

            textBlock.ContextMenu = contextMenu;
            // A left click opens the same menu that a right click would.
            textBlock.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
        }

        private static void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            // ContextMenu is always set here, because AddMyContextMenu assigns it before
            // subscribing this handler.
            textBlock.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Each handler is attached only when its action is non-null, so Invoke always has a
        /// target.
        /// </summary>
        private static void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            TextBlockExt tbx = menuItem.Tag as TextBlockExt;
            tbx.columnControl.Invoke();
        }
        private static void Export_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            TextBlockExt tbx = menuItem.Tag as TextBlockExt;
            tbx.export.Invoke();
        }
        private static void Import_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            TextBlockExt tbx = menuItem.Tag as TextBlockExt;
            tbx.import.Invoke();
        }
    }
}
