using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteLor.ButtonMenu
{
    /// <summary>
    /// A row of menu buttons that switches between pages: the selected menu's page is visible,
    /// all others are collapsed. T is the menu enum; its default value (None) means "no menu".
    /// Pages subscribe to the entry events in their constructors (indexer creates the entry),
    /// SetTextMenu/SetSettingsMenu fill the entries, CreateMenu builds the buttons.
    /// </summary>
    public class ButtonMenu<T> where T : struct, Enum
    {
        #region fields

        private readonly Dictionary<T, ButtonMenuEntry<T>> entries = new Dictionary<T, ButtonMenuEntry<T>>();
        /// <summary>
        /// Order of the SetTextMenu/SetSettingsMenu calls = order of the buttons.
        /// </summary>
        private readonly List<ButtonMenuEntry<T>> order = new List<ButtonMenuEntry<T>>();
        private T selectedMenu;
        private Grid menuGrid;

        #endregion fields

        #region properties

        public SolidColorBrush ButtonBrushSelected { get; set; } = new SolidColorBrush(Colors.SteelBlue);
        /// <summary>
        /// Background of a button that is not selected while the mouse is over it.
        /// </summary>
        public SolidColorBrush ButtonBrushHighlight { get; set; } = new SolidColorBrush(Colors.LightSteelBlue);
        public SolidColorBrush ButtonBrushNotSelected { get; set; } = new SolidColorBrush(Colors.Gainsboro);
        public SolidColorBrush TextBrushSelected { get; set; } = new SolidColorBrush(Colors.White);
        public SolidColorBrush TextBrushNotSelected { get; set; } = new SolidColorBrush(Colors.Black);
        public FontWeight TextWeight { get; set; } = FontWeights.SemiBold;
        /// <summary>
        /// True: only the selected button's text gets TextWeight; false: all buttons.
        /// </summary>
        public bool HighlightSelectedButton { get; set; }
        /// <summary>
        /// Space left and right of each button.
        /// </summary>
        public double HorizontalMargin { get; set; } = 2;
        public double BorderThickness { get; set; } = 1;

        /// <summary>
        /// The entry of a menu; created on first access.
        /// </summary>
        public ButtonMenuEntry<T> this[T menu]
        {
            get
            {
                if (!entries.TryGetValue(menu, out ButtonMenuEntry<T> entry))
                {
                    entry = new ButtonMenuEntry<T>(menu);
                    entries.Add(menu, entry);
                }
                return entry;
            }
        }

        /// <summary>
        /// Setting it enters that menu (PreEnterMenu may lock it, then nothing changes). A value
        /// that is not a member of T is ignored (e.g. ++ past the last menu).
        /// </summary>
        public T SelectedMenu
        {
            get => selectedMenu;
            set => Select(value);
        }

        #endregion properties

        #region events

        /// <summary>
        /// Raised after every change of the selected menu, after LeaveMenu and EnterMenu.
        /// </summary>
        public event EventHandler<MenuChangeInfo<T>> MenuChanged;

        #endregion events

        #region methods

        public ButtonMenu()
        {
        }

        /// <summary>
        /// The page of a menu as UserControl, null if there is none.
        /// </summary>
        public UserControl GetMenu(T menu)
        {
            return entries.TryGetValue(menu, out ButtonMenuEntry<T> entry) ? entry.Gui as UserControl : null;
        }

        /// <summary>
        /// A menu with a text button.
        /// </summary>
        public void SetTextMenu(T menu, string name, FrameworkElement gui)
        {
            ButtonMenuEntry<T> entry = Define(menu, gui);
            entry.IsSettingsMenu = false;
            entry.Name = name;
        }

        /// <summary>
        /// A menu with a symbol button (⚙) at the right end of the row.
        /// </summary>
        public void SetSettingsMenu(T menu, string toolTip, FrameworkElement gui)
        {
            ButtonMenuEntry<T> entry = Define(menu, gui);
            entry.IsSettingsMenu = true;
            entry.ToolTip = toolTip;
        }

        private ButtonMenuEntry<T> Define(T menu, FrameworkElement gui)
        {
            ButtonMenuEntry<T> entry = this[menu];
            entry.Gui = gui;
            entry.IsDefined = true;
            if (!order.Contains(entry))
            {
                order.Add(entry);
            }
            // Only the selected menu's page is shown.
            if (gui != null)
            {
                gui.Visibility = EqualityComparer<T>.Default.Equals(menu, selectedMenu) ? Visibility.Visible : Visibility.Collapsed;
            }
            return entry;
        }

        /// <summary>
        /// Builds one button per defined menu into the grid (text menus share the width, settings
        /// menus sit at the right end); replaces what the grid held before.
        /// </summary>
        public void CreateMenu(Grid grid)
        {
            menuGrid = grid;
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();

            List<ButtonMenuEntry<T>> orderedEntries = order.Where(e => !e.IsSettingsMenu).Concat(order.Where(e => e.IsSettingsMenu)).ToList();
            for (int i = 0; i < orderedEntries.Count; i++)
            {
                ButtonMenuEntry<T> entry = orderedEntries[i];
                ColumnDefinition column = new ColumnDefinition();
                grid.ColumnDefinitions.Add(column);

                Button button = new Button
                {
                    Content = entry.IsSettingsMenu ? "⚙" : entry.Name,
                    ToolTip = entry.ToolTip,
                    Tag = entry.Menu,
                    IsEnabled = entry.IsEnabled,
                    Margin = new Thickness(HorizontalMargin, 0, HorizontalMargin, 0),
                    BorderThickness = new Thickness(BorderThickness),
                    Padding = new Thickness(8, 2, 8, 2),
                };
                if (entry.IsSettingsMenu)
                {
                    button.FontFamily = new FontFamily("Segoe UI Symbol");
                }
                button.Click += Button_Click;
                button.MouseEnter += Button_MouseChanged;
                button.MouseLeave += Button_MouseChanged;
                Grid.SetColumn(button, i);
                grid.Children.Add(button);

                entry.Button = button;
                entry.Column = column;
                entry.UpdateButtonVisibility();
            }
            UpdateButtons();
        }

        /// <summary>
        /// If the selected menu is hidden, disabled or none, the first visible and enabled menu
        /// is selected.
        /// </summary>
        public void AssureAvailableMenuEntrySelected()
        {
            if (entries.TryGetValue(selectedMenu, out ButtonMenuEntry<T> current) && current.IsDefined && current.IsVisible && current.IsEnabled)
            {
                return;
            }
            ButtonMenuEntry<T> first = order.FirstOrDefault(e => e.IsVisible && e.IsEnabled);
            if (first != null)
            {
                Select(first.Menu);
            }
        }

        private void Select(T menu)
        {
            if (EqualityComparer<T>.Default.Equals(menu, selectedMenu) || !Enum.IsDefined(typeof(T), menu))
            {
                return;
            }
            T from = selectedMenu;

            entries.TryGetValue(menu, out ButtonMenuEntry<T> toEntry);
            if (toEntry != null)
            {
                PreMenuChangeInfo<T> pmci = new PreMenuChangeInfo<T>(from, menu);
                toEntry.RaisePreEnterMenu(this, pmci);
                if (pmci.Locked)
                {
                    return;
                }
            }

            MenuChangeInfo<T> mci = new MenuChangeInfo<T>(from, menu);
            if (entries.TryGetValue(from, out ButtonMenuEntry<T> fromEntry))
            {
                fromEntry.RaiseLeaveMenu(this, mci);
            }

            selectedMenu = menu;
            foreach (ButtonMenuEntry<T> entry in order)
            {
                if (entry.Gui != null)
                {
                    entry.Gui.Visibility = entry == toEntry ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            UpdateButtons();

            toEntry?.RaiseEnterMenu(this, mci);
            MenuChanged?.Invoke(this, mci);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SelectedMenu = (T)((Button)sender).Tag;
        }

        private void Button_MouseChanged(object sender, MouseEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Colours and weights of all buttons from the current selection.
        /// </summary>
        private void UpdateButtons()
        {
            if (menuGrid == null)
            {
                return;
            }
            foreach (ButtonMenuEntry<T> entry in order)
            {
                Button button = entry.Button;
                if (button == null)
                {
                    continue;
                }
                bool selected = EqualityComparer<T>.Default.Equals(entry.Menu, selectedMenu);
                button.Background = selected ? ButtonBrushSelected : (button.IsMouseOver ? ButtonBrushHighlight : ButtonBrushNotSelected);
                button.Foreground = selected ? TextBrushSelected : TextBrushNotSelected;
                button.FontWeight = (selected || !HighlightSelectedButton) ? TextWeight : FontWeights.Normal;
            }
        }

        #endregion methods
    }
}
