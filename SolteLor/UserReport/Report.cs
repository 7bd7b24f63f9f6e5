/*
 * Logs user interaction with a WPF window to the debug output. Start keeps the window and, through
 * StartNeu, attaches window-level handlers. A preview left-button-down walks up the visual tree to
 * a known control type and hands that control to its *Hit class. Opening a context menu records
 * the menu name and hooks that menu's own mouse-down. Text changes go to TextBoxHit. The static
 * fields are shared by every instance and subclass: oldTime throttles WriteReport, and
 * menuTextContext carries the menu name from a context menu's opening to the later click on one of
 * its items.
 */
using AlredorBasics;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
#pragma warning disable IDE0060 // Nicht verwendete Parameter entfernen

namespace SolteLor.UserReport
{
    public partial class Report
    {
        /// <summary>
        /// Time of the previous WriteReport call; it is updated even when that report was dropped.
        /// </summary>
        private static DateTime oldTime = DateTime.Now;
        private static Window window;
        /// <summary>
        /// Set in Window_ContextOpen; ContextMenuLeftButtonDown reads it instead of calling
        /// GetMenu.
        /// </summary>
        internal static string menuTextContext;

        public void Start(Window win)
        {
            window = win;

            // The handlers are registered with handledEventsToo true, so events already marked
            // handled by a control are still seen.
            StartNeu(win);
        }

        /// <summary>
        /// Derives a name from the dotted ToString of source and sender. For example, a source
        /// printing "SolteLor.MainWindow" has two parts and gives "MainWindow". A source with more
        /// parts, such as "System.Windows.Controls.Button: OK", falls back to the sender's second
        /// part. If either string has fewer than two parts, the result is "?".
        /// </summary>
        private string GetMenu(object sender, RoutedEventArgs e)
        {
            string[] senderParts = sender.ToString().Split('.');
            if (senderParts == null || senderParts.Length < 2)
            {
                return "?";
            }

            string[] sourceParts = e.Source.ToString().Split('.');
            if (sourceParts == null || sourceParts.Length < 2)
            {
                return "?";
            }

            if (sourceParts.Length == 2)
            {
                return sourceParts[1];
            }

            return senderParts[1];
        }

        /// <summary>
        /// Drops any call that comes within 0.2 s of the previous one unless forceWrite is set. The
        /// timestamp moves on every call, so for calls at 0.0, 0.1 and 0.25 s, the last two are
        /// both dropped: their gaps are 0.1 and 0.15 s.
        /// </summary>
        public static void WriteReport(string prefix, string text, string menu, bool forceWrite = false)
        {
            // Nur Zeit des Drückens /Drehens der Taste melden, nicht aber wie lange.
            DateTime nowTime = DateTime.Now;
            TimeSpan delta = nowTime.Subtract(oldTime);
            oldTime = nowTime;
            if (!forceWrite && delta.TotalSeconds < 0.2)
            {
                return;
            }

            // For example, prefix ">>>>>", text "Button 'OK' pressed" and menu "MainWindow" give
            // ">>>>> Button 'OK' pressed in 'MainWindow'".
            text = prefix + " " + text + " in '" + menu + "'";
            MyDebug.MyDbg.WriteLine(ConsoleColor.Cyan, text);
        }

        /// <summary>
        /// Attaches the handler set that reports through WriteReportOld, again with
        /// handledEventsToo true.
        /// </summary>
        private void StartAlt(Window win)
        {
            win.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Window_ButtonClicked), true);  // Damit wird auch der Button in der MessageBox erfasst
            win.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Window_TextChanged), true);  // statt KeyDownEvent, gefaellt mir aber nicht
            win.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(Window_SelectionChanged), true);  // Including Combobox-Items, Tab-Items, RadioButtons
            win.AddHandler(FrameworkElement.ContextMenuClosingEvent, new ContextMenuEventHandler(Window_ContextClose), true);
        }

        /// <summary>
        /// Reports a context-menu choice when the menu closes. It only handles menus whose exact
        /// source type is Button or TextBlock.
        /// </summary>
        private void Window_ContextClose(object sender, ContextMenuEventArgs e)
        {
            MyDebug.MyDbg.WriteLine(@"Window_ContextClose()-----------------------------------------------------------------------");
            string menu = GetMenu(sender, e);
            Type type = e.OriginalSource.GetType();
            if (type == typeof(Button) || type == typeof(TextBlock))
            {
                ContextMenu cm = null;
                if (type == typeof(Button))
                {
                    cm = ((Button)e.OriginalSource).ContextMenu;
                }
                else if (type == typeof(TextBlock))
                {
                    cm = ((TextBlock)e.OriginalSource).ContextMenu;
                }

                if (cm != null)
                {
                    int selectedIndex = -1;
                    // Reads the ContextMenu's non-public FocusedInfo through reflection to find
                    // the focused item's index. If the property or its Index is absent,
                    // selectedIndex stays -1 and nothing is reported.
                    PropertyInfo? pi = cm.GetType().GetProperty("FocusedInfo", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                    if (pi != null)
                    {
                        object? obj = pi.GetValue(cm, null);
                        if (obj != null)
                        {
                            pi = obj.GetType().GetProperty("Index", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                            if (pi != null)
                            {
                                selectedIndex = (int)pi.GetValue(obj, null);
                            }

                            pi = obj.GetType().GetProperty("Item", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
                            if (pi != null)
                            {
                                MenuItem miTemp = (MenuItem)pi.GetValue(obj, null);
                            }
                        }
                    }

                    if (selectedIndex >= 0)
                    {
                        MenuItem mi0 = (MenuItem)cm.Items.GetItemAt(0);
                        MenuItem mi = (MenuItem)cm.Items.GetItemAt(selectedIndex);
                        if (mi != null)
                        {
                            // A bold first item is taken as the menu's title and named in the
                            // report.
                            if (mi0 != null && mi0.FontWeight == FontWeights.Bold)
                            {
                                WriteReportOld($"ContextMenu '{mi0.Header}' selected '{mi.Header}'", menu, true);
                            }
                            else
                            {
                                WriteReportOld($"ContextMenu selected {mi.Header}", menu, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exact type comparison means subclasses of Button, CheckBox or RadioButton are not
        /// reported. A Button with non-string content is named by its ToolTip instead.
        /// </summary>
        private void Window_ButtonClicked(object sender, RoutedEventArgs e)
        {
            string menu = GetMenu(sender, e);
            if (e.OriginalSource.GetType() == typeof(Button))
            {
                Button button = (Button)e.OriginalSource;
                if (button.Content != null && button.Content.GetType() == typeof(string))
                {
                    WriteReportOld($"Button '{button.Content}' pressed", menu, true);
                }
                else
                {
                    WriteReportOld($"Button '{button.ToolTip}' pressed", menu, true);
                }
            }
            else if (e.OriginalSource.GetType() == typeof(CheckBox))
            {
                CheckBox cb = (CheckBox)e.OriginalSource;
                WriteReportOld($"CheckBox '{cb.Content}' toggled to '{cb.IsChecked}'", menu, true);
            }
            else if (e.OriginalSource.GetType() == typeof(RadioButton))
            {
                RadioButton rb = (RadioButton)e.OriginalSource;
                // Not forced, so a radio-button click within 0.2 s of the previous report is
                // dropped.
                WriteReportOld($"RadioButton '{rb.Content}' toggled to '{rb.IsChecked}'", menu, false);
            }
        }

        private void Window_TextChanged(object sender, TextChangedEventArgs e)
        {
            string menu = GetMenu(sender, e);
            TextBox? tb = e.OriginalSource as TextBox;
            if (tb == null)
            {
                return;
            }
            WriteReportOld("TextBox '" + tb.Name + "' changed to '" + tb.Text + "'", menu);
        }

        private void Window_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string menu = GetMenu(sender, e);
            if (e.OriginalSource.GetType() == typeof(ComboBox))
            {
                // Auch ItemSelection der ComboBox
                ComboBox cb = (ComboBox)e.OriginalSource;
                string? sel = null;
                // The selected item's text is read from the property named by DisplayMemberPath.
                // If no such public property exists, sel stays null and the report uses
                // SelectedValue instead.
                if (cb != null && cb.SelectedItem != null && cb.DisplayMemberPath != null)
                {
                    PropertyInfo? pi = cb.SelectedItem.GetType().GetProperty(cb.DisplayMemberPath);
                    if (pi != null)
                    {
                        sel = (string?)pi.GetValue(cb.SelectedItem, null);
                    }

                    if (sel != null)
                    {
                        WriteReportOld("ComboBox '" + cb.Name + "' changed to '" + sel + "'", menu, true);
                    }
                    else
                    {
                        // "-" stands for no selection: either a negative index or a null
                        // SelectedValue.
                        string sec = (cb.SelectedIndex < 0 || cb.SelectedValue == null
                            ? "-"
                            : cb.SelectedValue.ToString()
                            ) ?? "";
                        WriteReportOld("ComboBox '" + cb.Name + "' changed to '" + sec + "'", menu, true);
                    }
                }
            }
            else if (e.OriginalSource.GetType() == typeof(DataGrid))
            {
                DataGrid dg = (DataGrid)e.OriginalSource;
                WriteReportOld($"GridView '{dg.Name}' toggled to line '{dg.SelectedIndex}'", menu);
            }
            else if (e.OriginalSource.GetType() == typeof(TabControl))
            {
                TabControl tc = (TabControl)e.OriginalSource;
                // The cast requires the TabControl's items to be TabItem objects.
                TabItem ti = (TabItem)tc.SelectedItem;
                WriteReportOld($"TabControl '{tc.Name}' toggled to '{ti.Header}'", menu, true);
            }
        }

        /// <summary>
        /// Older-style reports use the same "&gt;&gt;&gt;&gt;&gt;" prefix and are throttled unless
        /// force is set.
        /// </summary>
        public static void WriteReportOld(string text, string menu, bool force = false)
        {
            WriteReport(">>>>>", text, menu, force);
        }

        /// <summary>
        /// handledEventsToo is true so that controls marking mouse-down or text changes as handled
        /// do not hide them from the report.
        /// </summary>
        private void StartNeu(Window win)
        {
            win.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent
                          , new RoutedEventHandler(Window_MouseClicked), true);
            win.AddHandler(FrameworkElement.ContextMenuOpeningEvent
                          , new ContextMenuEventHandler(Window_ContextOpen), true);

            win.AddHandler(TextBoxBase.TextChangedEvent   // statt KeyDownEvent, gefaellt mir aber nicht
                          , new TextChangedEventHandler(Window_TextChangedNew), true);
        }

        private void Window_TextInput(object sender, RoutedEventArgs e)
        {
            TextBox? tb = e.OriginalSource as TextBox;
            if(tb == null)
            {
                return;
            }
            MyDebug.MyDbg.WriteLine($"Window_TextInput({tb.SelectionStart})-----------------------------------------------------------------------");
        }

        /// <summary>
        /// Only forwards the event; TextBoxHit decides by focus whether to report.
        /// </summary>
        private void Window_TextChangedNew(object sender, TextChangedEventArgs e)
        {
            string menu = GetMenu(sender, e);
            TextBox? tb = e.OriginalSource as TextBox;
            if (tb == null)
            {
                return;
            }
            TextBoxHit.Changed(menu, tb);
        }

        private void Window_ContextOpen(object sender, ContextMenuEventArgs e)
        {
            menuTextContext = GetMenu(sender, e);
            // Reads the event's non-public TargetElement through the AlredorBasics helper to reach
            // the element that owns the opening menu.
            FrameworkElement? fe = (FrameworkElement)Basics.GetPrivateProperty(e, "TargetElement");
            if (fe == null)
            {
                return;
            }
            ContextMenu? cm = fe.ContextMenu;
            if (cm == null)
            {
                return;
            }

            // Remove any previous handlers, so they won't be double-inserted
            cm.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(ContextMenuLeftButtonDown);
            // Delegates to the same instance method compare equal, so the -= removes the
            // subscription added at an earlier opening. Each menu thus keeps one subscription
            // however often it opens.
            cm.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ContextMenuLeftButtonDown);
        }

        private void ContextMenuLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Climbs from the clicked visual to the enclosing MenuItem; a click that lies inside
            // no MenuItem is ignored.
            MenuItem? mi = FindVisualParent<MenuItem>(e.OriginalSource as DependencyObject);
            if (mi != null)
            {
                MenuItemHit.Clicked(menuTextContext, mi);
            }
        }

        /// <summary>
        /// Recursive walk up the visual tree, starting at the child's parent, so the starting
        /// element itself is never matched. Matching uses the exact type, so subclasses do not
        /// count. It returns null at the root, or when GetParent throws, which it does for a null
        /// child or one that is not a Visual.
        /// </summary>
        public object? FindVisualParent(Type type, DependencyObject child)
        {
            DependencyObject? parentObject = null;
            try
            {
                parentObject = VisualTreeHelper.GetParent(child);
            }
            catch (Exception e)
            {
                MyDebug.MyDbg.WriteLine($"Exception in FindVisualParent(): {e}");
            }
            if (parentObject == null)
            {
                return null;
            }

            if (parentObject.GetType() == type)
            {
                return parentObject;
            }
            else
            {
                return FindVisualParent(type, parentObject);
            }
        }

        private void Window_MouseClicked(object sender, RoutedEventArgs e)
        {
            string menu = GetMenu(sender, e);
            // Each type in visualParentTypes is searched over the whole ancestor chain in turn. A
            // Button inside a DataGridRow therefore reports the Button, because Button comes
            // earlier in the list, not because it is nearer.
            object? obj = FindVisualParent(visualParentTypes, e.OriginalSource as DependencyObject);

            // Clicks with no listed ancestor type produce no report.
            if (obj != null)
            {
                Type type = obj.GetType();
                if (type == typeof(Button))
                {
                    ButtonHit.Clicked(menu, (Button)obj);
                }
                else if (type == typeof(CheckBox))
                {
                    CheckBoxHit.Clicked(menu, (CheckBox)obj);
                }
                else if (type == typeof(ComboBoxItem))
                {
                    ComboBoxItemHit.Clicked(menu, (ComboBoxItem)obj);
                }
                else if (type == typeof(RadioButton))
                {
                    RadioButtonHit.Clicked(menu, (RadioButton)obj);
                }
                else if (type == typeof(TabItem))
                {
                    TabItemHit.Clicked(menu, (TabItem)obj);
                }
                else if (type == typeof(DataGridRow))
                {
                    DataGridRowHit.Clicked(menu, (DataGridRow)obj);
                }
                else if (type == typeof(TextBox))
                {
                    TextBoxHit.Clicked(menu, (TextBox)obj);
                }
                else if (type == typeof(Expander))
                {
                    ExpanderHit.Clicked(menu, (Expander)obj);
                }
            }
        }

        /// <summary>
        /// Priority comes from array order, not from nearness in the tree. Each type costs one full
        /// walk up to the root until one of them matches.
        /// </summary>
        public object FindVisualParent(Type[] types, DependencyObject child)
        {
            object obj;
            foreach (Type type in types)
            {
                obj = FindVisualParent(type, child);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// The order of this list sets which control wins when several of them enclose the click.
        /// </summary>
        private Type[] visualParentTypes = new Type[]
        { typeof(Button)
        , typeof(CheckBox)
        , typeof(ComboBoxItem)
        , typeof(RadioButton)
        , typeof(TabItem)
        , typeof(DataGridRow)
        , typeof(TextBox)
        , typeof(Expander)
        };

        /// <summary>
        /// Always forces the write, bypassing the 0.2 s throttle, and surrounds the report with
        /// blank debug lines.
        /// </summary>
        public static void WriteReportNew(string menu, string text)
        {
            MyDebug.MyDbg.WriteLine();
            WriteReport(">>>>>", text, menu, true);
            MyDebug.MyDbg.WriteLine();
        }
    }
}
