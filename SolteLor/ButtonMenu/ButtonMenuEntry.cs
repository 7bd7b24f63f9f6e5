using System;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor.ButtonMenu
{
    /// <summary>
    /// One menu of a ButtonMenu: its button and the page (FrameworkElement) it shows. Created by
    /// the ButtonMenu indexer on first use, so pages can subscribe to the events before the
    /// buttons exist; SetTextMenu/SetSettingsMenu fill it.
    /// </summary>
    public class ButtonMenuEntry<T> where T : struct, Enum
    {
        #region fields

        private string name;
        private string toolTip;
        private bool isVisible = true;
        private bool isEnabled = true;

        #endregion fields

        #region properties

        public T Menu { get; }

        /// <summary>
        /// Text of the button (text menus).
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                if (Button != null && !IsSettingsMenu)
                    Button.Content = value;
            }
        }

        public string ToolTip
        {
            get => toolTip;
            set
            {
                toolTip = value;
                if (Button != null)
                    Button.ToolTip = value;
            }
        }

        /// <summary>
        /// A hidden menu keeps no room in the button row and cannot be selected by
        /// AssureAvailableMenuEntrySelected.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                UpdateButtonVisibility();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                if (Button != null)
                    Button.IsEnabled = value;
            }
        }

        /// <summary>
        /// The page shown while this menu is selected.
        /// </summary>
        public FrameworkElement Gui { get; internal set; }

        /// <summary>
        /// True for the symbol button at the right end (SetSettingsMenu).
        /// </summary>
        public bool IsSettingsMenu { get; internal set; }

        /// <summary>
        /// True once SetTextMenu or SetSettingsMenu has been called.
        /// </summary>
        public bool IsDefined { get; internal set; }

        internal Button Button { get; set; }
        internal ColumnDefinition Column { get; set; }

        #endregion properties

        #region events

        public event EventHandler<MenuChangeInfo<T>> EnterMenu;
        public event EventHandler<MenuChangeInfo<T>> LeaveMenu;
        public event EventHandler<PreMenuChangeInfo<T>> PreEnterMenu;

        #endregion events

        #region methods

        internal ButtonMenuEntry(T menu)
        {
            Menu = menu;
        }

        internal void RaiseEnterMenu(object sender, MenuChangeInfo<T> mci) => EnterMenu?.Invoke(sender, mci);
        internal void RaiseLeaveMenu(object sender, MenuChangeInfo<T> mci) => LeaveMenu?.Invoke(sender, mci);
        internal void RaisePreEnterMenu(object sender, PreMenuChangeInfo<T> pmci) => PreEnterMenu?.Invoke(sender, pmci);

        internal void UpdateButtonVisibility()
        {
            if (Button != null)
                Button.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            if (Column != null)
                Column.Width = isVisible ? (IsSettingsMenu ? GridLength.Auto : new GridLength(1, GridUnitType.Star)) : new GridLength(0);
        }

        #endregion methods
    }
}
