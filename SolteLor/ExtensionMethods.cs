/*
 * Extension helpers for WPF controls: keeping a TabControl's selection on a visible tab, giving
 * string-headed tabs one shared width, assigning TextBox and ComboBox values with a given change
 * handler detached so it does not fire, and opening a ContextMenu from code, optionally raising
 * ContextMenuOpening on an owner element.
 */
using AlredorBasics;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Leaves a visible selection alone; otherwise selects the first Visible tab, or -1 when
        /// there is none. Every item must be a TabItem or the cast throws.
        /// </summary>
        public static void FixTabVisibility(this TabControl tc)
        {
            var item = (TabItem)tc.SelectedItem;
            if ((item == null) || (item.Visibility != Visibility.Visible))
            {
                for (int i = 0; i < tc.Items.Count; i++)
                {
                    item = (TabItem)tc.Items[i];
                    if (item.Visibility == Visibility.Visible)
                    {
                        tc.SelectedIndex = i;
                        return;
                    }
                }
                tc.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Calculates the maximum width of tab headers by measuring each header, compares them and then sets all to the maximum width.
        /// </summary>
        /// <param name="tabControl">TabControl to fix width.</param>
        /// <param name="selection">Use only this tabs. Selection string such as "13" for tab 1 and 3</param>
        public static void EqualizeTabs(this TabControl tabControl, string selection = null)
        {
            double newWidth = 0;

            if (tabControl == null) return;

            for (int i = 0; i < tabControl.Items.Count; i++)
            {
                if (tabControl.Items[i] is TabItem t && t.Header is string)
                {
                    // Indexes are matched as text inside selection, so "13" picks tabs 1 and 3,
                    // and also tab 13 when there are that many.
                    if (string.IsNullOrEmpty(selection) || selection.Contains(i.ToString()))
                    {
                        double width = Misc.MeasureString(t);
                        if (width > newWidth) newWidth = width;
                    }
                }
            }

            for (int i = 0; i < tabControl.Items.Count; i++)
            {
                if (tabControl.Items[i] is TabItem t && t.Header is string)
                {
                    if (string.IsNullOrEmpty(selection) || selection.Contains(i.ToString()))
                    {
                        // The 30 units are added on top of the widest measured header.
                        t.Width = newWidth + 30;
                    }
                }
            }
        }

        /// <summary>
        /// The handler is attached afterwards even if it was not attached before the call.
        /// </summary>
        public static void SetTextSave(this TextBox tb, string text, TextChangedEventHandler handler)
        {
            tb.TextChanged -= handler;
            tb.Text = text;
            tb.TextChanged += handler;
        }

        public static void SetSelectedValueSave(this ComboBox cb, object value, SelectionChangedEventHandler handler)
        {
            cb.SelectionChanged -= handler;
            cb.SelectedValue = value;
            cb.SelectionChanged += handler;
        }

        public static void SetSelectedIndexSave(this ComboBox cb, int index, SelectionChangedEventHandler handler)
        {
            cb.SelectionChanged -= handler;
            cb.SelectedIndex = index;
            cb.SelectionChanged += handler;
        }

        public static void Open(this ContextMenu cm, object owner = null)
        {
            if (cm == null) return;

            // https://docs.microsoft.com/en-us/dotnet/framework/wpf/controls/how-to-programmatically-open-a-contextmenu

            cm.IsOpen = true;

            // Without a FrameworkElement owner only IsOpen is set.
            if (owner is not FrameworkElement element) return;

            element.ContextMenu = cm; 

            // ContextMenuEventArgs has no public constructor, so it is built through reflection
            // with the element and true as arguments, and its TargetElement is set through
            // Basics.SetPrivateProperty.
            var t = (ContextMenuEventArgs)Activator.CreateInstance(typeof(ContextMenuEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { element, true }, null);
            Basics.SetPrivateProperty(t, "TargetElement", element);
            // RaiseEvent requires the RoutedEvent to be set on the arguments.
            t.RoutedEvent = FrameworkElement.ContextMenuOpeningEvent;
            element.RaiseEvent(t);

        }
    }
}
