/*
 * Turns a click on a context-menu item into one report line. The menu is named by the
 * ContextMenu's Name, or by the header of a first item that is not hit-test visible. The item text
 * comes from a string header or a CheckBox header. A checkable item also gets its toggled state.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolteLor.UserReport
{
    internal class MenuItemHit : Report
    {
        internal static void Clicked(string menu, MenuItem item)
        {
            string parentText = "?";
            string itemText = "?";
            bool? selected = null;

            ContextMenu? cm = item.Parent as ContextMenu;
            if (cm != null)
            {
                if (!string.IsNullOrEmpty(cm.Name))
                {
                    parentText = cm.Name;
                }

                if (cm.Items.Count > 0)
                {
                    // A first item that ignores hit testing serves as a title row, and its header
                    // overrides the Name.
                    if (cm.Items[0] is MenuItem mi && !mi.IsHitTestVisible)
                    {
                        parentText = (string)mi.Header;
                    }
                }
            }

            if (item.Header is string headerAsString)
            {
                itemText = headerAsString;

                if (item.IsCheckable)
                {
                    selected = item.IsChecked;
                }
            }

            if (item.Header is CheckBox checkBox)
            {
                itemText = checkBox.Content as string;
                selected = checkBox.IsChecked;
            }

            // The negated state is printed because the caller runs on preview mouse-down, before
            // the toggle; for example, IsChecked false prints " to True".
            WriteReportNew(menu, $"selected '{itemText}' in ContextMenu '{parentText}'{(selected == null ? "" : $" to {!selected}")}");
        }
    }
}
