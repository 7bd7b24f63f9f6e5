/*
 * Reports a TabItem click as its header and the Name of the TabControl that holds it.
 */
using System.Windows.Controls;

namespace SolteLor.UserReport
{
    internal class TabItemHit : Report
    {
        internal static void Clicked(string menu, TabItem item)
        {
            // Requires the item's Parent to be a TabControl; any other parent makes this cast
            // throw.
            TabControl tab = (TabControl)item.Parent;
            WriteReportNew(menu, $"selected '{item.Header}' in TabControl '{tab.Name}'");
        }
    }
}
