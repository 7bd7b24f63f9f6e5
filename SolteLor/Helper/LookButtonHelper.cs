/*
 * Builds a LookButton's context menu with a bold, unclickable title and optional entries for
 * column control, export and import. The three actions are stored on the button, and every entry
 * carries the button in its Tag. The shared static click handlers can therefore find the button
 * and run its stored action. An entry is added only for an action that is not null.
 */
using AlredorBasics;
using MyDebug;
using SolteLor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor.Helper
{
    public static class LookButtonHelper
    {
        public static void AddMyContextMenu(this LookButton lookButton, string menuName, Action columnControl, Action export, Action import)
        {
            // An existing menu is reused and extended. Calling this twice adds a second title and
            // a second set of entries.
            ContextMenu cm = lookButton.ContextMenu ?? new ContextMenu();

            // The actions are stored even when they are null, which replaces any earlier ones.
            lookButton.ColumnAction = columnControl;
            lookButton.ExportAction = export;
            lookButton.ImportAction = import;

            MenuItem item = new MenuItem();
            item.Header = Misc.GetLoc("TextBlockHelper_Title") + " – " + menuName;
            item.FontWeight = FontWeights.Bold;
            item.IsHitTestVisible = false;
            item.Padding = new Thickness(4, 4, 4, 10);
            // Inserting at index 0 places the title above any items the menu already had.
            cm.Items.Insert(0,item);

            if (columnControl != null)
            {
                item = new MenuItem();
                item.Tag = lookButton;
                item.Header = Misc.GetLoc("TextBlockHelper_ColumnText");
                item.Click += ColumnControl_Click;
                item.Padding = new Thickness(4);
                cm.Items.Add(item);
            }

            if (export != null)
            {
                item = new MenuItem();
                item.Tag = lookButton;
                item.Header = Misc.GetLoc("TextBlockHelper_ExportText") + " " + menuName;
                item.Foreground = Brushes.DarkBlue;
                item.Click += Export_Click;
                item.Padding = new Thickness(4);
                cm.Items.Add(item);
            }

            if (import != null)
            {
                item = new MenuItem();
                item.Tag = lookButton;
                item.Header = Misc.GetLoc("TextBlockHelper_ImportText") + " " + menuName;
                item.Foreground = Brushes.DarkBlue;
                item.Click += Import_Click;
                item.Padding = new Thickness(4);
                cm.Items.Add(item);
            }

            lookButton.ContextMenu = cm;
        }

        private static void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            LookButton lb = ((MenuItem)sender).Tag as LookButton;
            // The entry exists only when its action was not null, so the stored action is expected
            // to be set when it is clicked.
            if (lb != null) lb.ColumnAction.Invoke();
        }

        private static void Export_Click(object sender, RoutedEventArgs e)
        {
            LookButton lb = ((MenuItem)sender).Tag as LookButton;
            if (lb != null) lb.ExportAction.Invoke();
        }

        private static void Import_Click(object sender, RoutedEventArgs e)
        {
            LookButton lb = ((MenuItem)sender).Tag as LookButton;
            if (lb != null) lb.ImportAction.Invoke();
        }
    }
}
