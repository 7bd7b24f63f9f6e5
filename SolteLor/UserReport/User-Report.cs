using AlredorBasics;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolteLor.UserReport
{
    internal class ButtonHit : Report
    {
        internal static void Clicked(string menu, Button button)
        {
            // Only string content is quoted; other content falls back to the tooltip.
            if (button.Content != null && button.Content.GetType() == typeof(string))
            {
                string text = $"'{button.Content}'";
                if (button.ToolTip != null)
                {
                    text += $" ({button.ToolTip})";
                }
                WriteReportNew(menu, $"Button {text} pressed");
            }
            else if (button.ToolTip != null)
            {
                WriteReportNew(menu, $"Image Button '{button.ToolTip}' pressed");
            }
            else
            {
                WriteReportNew(menu, $"unknown Button pressed");
            }
        }
    }

    internal class CheckBoxHit : Report
    {
        internal static void Clicked(string menu, CheckBox cb)
        {
            string txt = null;
            if (cb.Content != null)
            {
                txt = cb.Content as string;
            }
            else if (cb.ToolTip != null)
            {
                txt = cb.ToolTip as string;
            }

            if (string.IsNullOrEmpty(txt))
            {
                txt = "?";
            }

            // Inverted state is logged, so the report names the value before the click is applied.
            WriteReportNew(menu, $"CheckBox '{txt}' toggled to '{!cb.IsChecked}'");
        }
    }

    internal class ComboBoxItemHit : Report
    {
        internal static void Clicked(string menu, ComboBoxItem item)
        {
            ComboBox cb = ItemsControl.ItemsControlFromItemContainer(item) as ComboBox;

            string cbName = cb != null ? cb.Name : "???";
            string txt = "???";

            if (item.Content.GetType() == typeof(string))
            {
                txt = item.Content.ToString();
            }
            else if (item.Content.GetType() == typeof(StackPanel))
            {
                var txts = ((StackPanel)item.Content).Children.OfType<TextBlock>();
                if (txts != null && txts.Count() > 0)
                {
                    TextBlock tb = txts.First();
                    if (tb != null)
                    {
                        txt = tb.Text;
                    }
                }
            }
            else
            { // ComboBox with items assigned by list: DataContext ist das element
                var o = item.DataContext;
                Type t = o.GetType();
                string n = !string.IsNullOrEmpty(cb.DisplayMemberPath) ? cb.DisplayMemberPath : "Name";
                System.Reflection.PropertyInfo info = t.GetProperty(n);
                if (info != null)
                {
                    txt = info.GetValue(o)?.ToString();
                }
            }
            WriteReportNew(menu, $"selected '{txt}' in ComboBox '{cbName}'");
        }
    }

    internal class DataGridRowHit : Report
    {
        internal static void Clicked(string menu, DataGridRow row)
        {
            string id = "";
            string name = "";
            string add = "";
            // DataGridOwner is read through a non-public property since DataGridRow does not
            // expose its grid publicly.
            DataGrid dg = (DataGrid)Basics.GetPrivateProperty(row, "DataGridOwner");
            var o = row.DataContext;
            Type t = o.GetType();
            var info = t.GetProperty("Id");
            if (info != null)
            {
                id = $"{info.Name} '{info.GetValue(o)}'";
            }
            info = t.GetProperty("Name");
            if (info != null)
            {
                name = $"{info.Name} '{info.GetValue(o)}'";
            }

            // Ctrl-clicking a row that is already selected deselects it, so it is logged as
            // "de-selected".
            if (row.IsSelected)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    add = "de-";
                }
            }

            WriteReportNew(menu, $"{add}selected row {row.GetIndex()} {id} {name} in DataGrid '{dg.Name}'");
        }
    }

    internal class ExpanderHit : Report
    {
        internal static void Clicked(string menu, Expander exp)
        {
            string txt = null;
            if (exp.Content != null)
            {
                txt = exp.Content as string;
            }
            else if (exp.ToolTip != null)
            {
                txt = exp.ToolTip as string;
            }

            if (string.IsNullOrEmpty(txt))
            {
                txt = "?";
            }

            WriteReportNew(menu, $"Expander.IsExpanded '{txt}' toggled to '{exp.IsExpanded}'");
        }
    }
}
