/*
 * Holds the state of one image-assistant panel and moves it among Hidden, Shrunk and Expanded,
 * while also serving as a binding source for text, font size and option-menu flags through
 * property-change notifications. Every instance registers in a static list, so GlobalEnable,
 * HideAll, ShrinkAll and ExpandAll can apply one state to all panels. Setting AssistVisibility
 * remembers the last non-hidden state, saves the column size when leaving Expanded and raises
 * VisibilityChanged_EventHandler. After Init, a subscriber to that event resizes the hosting grid
 * column, toggles the splitter and reference columns and tells the user control whether it is
 * expanded, so AssistGuiColumn has to be assigned before Init runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Drawing;
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GuideMaster.ImageAssistant
{
    /// <summary>
    /// Closely linked to UserControl_ImageAssistant.xaml.cs
    /// </summary>
    /// 
    public class AssistControl : INotifyPropertyChanged
    {
        public const double SizeLimit = 42.0;

        #region Static

        /// <summary>
        /// The constructor appends each new instance, and the static HideAll, ShrinkAll and
        /// ExpandAll walk this list in insertion order.
        /// </summary>
        static internal List<AssistControl> AssistControlList { get; set; } = new List<AssistControl>();
        /// <summary>
        /// Written only by GlobalEnable, which stores true only for an argument of exactly true, so
        /// null counts as disabled.
        /// </summary>
        public static bool IsEnabled { get; private set; } = false;

        #endregion Static

        #region GUI Bindings

        #region OptionsVisible
        bool _OptionsVisible;
        /// <summary>
        /// True if the option menu in AssistentImage is shown
        /// </summary>
        public bool OptionsVisible
        {
            get { return _OptionsVisible; }
            set
            {
                // Notifies only on an actual change, so assigning the same value again raises no
                // PropertyChanged.
                if ( value != _OptionsVisible)
                {
                    _OptionsVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion OptionsVisible
        #region InfoText
        string _infoText;
        public string InfoText
        {
            get { return _infoText; }
            set 
            {
                if (value != _infoText)
                {
                    _infoText = value;
                    NotifyPropertyChanged();
                    // InfoTextVisibility is computed from InfoText, so its binding has to be told
                    // to re-read whenever the text changes.
                    NotifyPropertyChanged(nameof(InfoTextVisibility));
                }
            }
        }
        #endregion InfoText
        #region OverlayText
        string _overlayText;
        public string OverlayText
        {
            get { return _overlayText; }
            set
            {
                if (value != _overlayText)
                {
                    _overlayText = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion OverlayText
        #region InfoTextVisibility
        /// <summary>
        /// Null or empty text collapses the info block; any other text, even whitespace, shows it.
        /// </summary>
        public Visibility InfoTextVisibility => string.IsNullOrEmpty(InfoText) ? Visibility.Collapsed : Visibility.Visible;
        #endregion InfoTextBlockVisibility
        #region InfotextFontSize
        /// <summary>
        /// Larger font in big-status mode; this property has no setter, so IsInBigStatus raises its
        /// change notification.
        /// </summary>
        public int InfoTextFontSize => IsInBigStatus ? 30 : 20;
        #endregion InfotextFontSize
        #region MarkerEditable
        public bool MarkerEditable
        {
            // Forwards to the marker repository of the user control, so it only works after Init
            // has created AssistantUserControl.
            get { return AssistantUserControl.MarkerRepository.MarkerEditable; }
            set { AssistantUserControl.MarkerRepository.MarkerEditable = value; }
        }
        #endregion MarkerEditable

        #endregion GUI Bindings

        #region VisibilityChangedEventArgs
        /// <summary>
        /// The reason for the <see cref="VisibilityChanged_EventHandler"/>
        /// </summary>
        public class VisibilityChangedEventArgs : EventArgs
        {
            public ImageAssistantVisibilities From { get; internal set; }
            public ImageAssistantVisibilities To { get; internal set; }
            /// <summary>
            /// Filled only by UpdateVisibilityInAllMenus; the two-argument constructor leaves it
            /// false.
            /// </summary>
            public bool IsExpanded { get; internal set; }

            public VisibilityChangedEventArgs() { }
            public VisibilityChangedEventArgs(ImageAssistantVisibilities from, ImageAssistantVisibilities to)
            {
                From = from;
                To = to;
            }
        }
        #endregion VisibilityChangedEventArgs
        #region AssistVisibility
        /// <summary>
        /// Enum for visibility of Image Assistant User Control.
        /// </summary>
        public enum ImageAssistantVisibilities
        {
            /// <summary>
            /// Hidden is the default value of the backing field, so a new instance is Hidden until
            /// its constructor assigns a state.
            /// </summary>
            Hidden = 0,
            Shrunk,
            Expanded
        }
        /// <summary>
        /// Occurs at <see cref="AssistVisibility"/> changed.
        /// </summary>
        public event EventHandler<VisibilityChangedEventArgs> VisibilityChanged_EventHandler;
        /// <summary>
        /// The <see cref="ImageAssistantVisibilities"/>.
        /// </summary>
        public ImageAssistantVisibilities AssistVisibility 
        { 
            get { return _assistVisibility; } 
            set 
            {
                // The previous state is captured before overwriting, because handlers and the
                // expanded-size capture need to know which state is being left.
                var from = _assistVisibility;
                _assistVisibility = value;
                // There is no equality check here: assigning the current state again still raises
                // VisibilityChanged_EventHandler and re-runs the GUI update.
                if ( value != ImageAssistantVisibilities.Hidden)
                {
                    // VisibleAssistVisibility keeps the last shown state, so going Expanded and
                    // then Hidden leaves it at Expanded.
                    VisibleAssistVisibility = value;
                }
                UpdateVisibilityInAllMenus(from, _assistVisibility);
            } 
        }
        ImageAssistantVisibilities _assistVisibility;
        #endregion AssistVisibility
        /// <summary>
        /// The AssistControl's parent element
        /// </summary>
        public Grid MainGrid { get; private set; }
        /// <summary>
        /// Is True if the <see cref="UserControl_ImageAssistant"/> is 
        /// used as a big status in the execution control.
        /// </summary>
        public bool IsInBigStatus
        {
            get { return _isInBigStatus; }
            set
            {
                if (value != _isInBigStatus)
                {
                    _isInBigStatus = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(InfoTextFontSize));
                }
            }
        }
        bool _isInBigStatus;
        /// <summary>
        /// The current marker data for assist image.
        /// Is always updated when the
        /// <see cref="AssistantUserControl"/>'s marker entry changes.
        /// </summary>
        public AssistEntry CurrentAssistEntry { get; set; }
        /// <summary>
        /// Assigning the column also records its current Width and MinWidth as the size to restore
        /// on Expanded; a null value throws here.
        /// </summary>
        public ColumnDefinition AssistGuiColumn
        {
            get { return _assistGuiColumn; }
            set 
            { 
                _assistGuiColumn = value;
                ExpandedGuiColumnWidth = value.Width;
                ExpandedGuiColumnMinWidth = value.MinWidth;
            }
        }
        ColumnDefinition _assistGuiColumn;
        /// <summary>
        /// Saved expanded size; it is refreshed each time the state leaves Expanded, so a splitter
        /// drag made while expanded is kept.
        /// </summary>
        GridLength ExpandedGuiColumnWidth { get; set; }
        double ExpandedGuiColumnMinWidth { get; set; }
        /// <summary>
        /// Columns whose visibility follows <see cref="AssistVisibility"/>.
        /// Used for external GUI settings 'outside' 
        /// <see cref="UserControl_ImageAssistant"/>.
        /// <para>Usefull if you add more than one Image Assist instance.</para>
        /// </summary>
        public List<DataGridColumn> AssistRefColumns { get; set; } = new List<DataGridColumn>();
        /// <summary>
        /// Initial state: globalEnabled false gives Hidden; otherwise isInitialVisible true gives
        /// Expanded and false gives Shrunk.
        /// </summary>
        public AssistControl(bool globalEnabled, bool isInitialVisible, EventHandler<VisibilityChangedEventArgs> eventHandler)
        {
            // This assignment runs before any handler is attached and before Init, so it raises no
            // event and touches no GUI; the state only reaches the layout in Init.
            AssistVisibility = globalEnabled ? (isInitialVisible ? ImageAssistantVisibilities.Expanded : ImageAssistantVisibilities.Shrunk) : ImageAssistantVisibilities.Hidden;
            VisibilityChanged_EventHandler += eventHandler;
            // Registration makes the instance reachable by the static bulk methods.
            AssistControlList.Add(this);
        }
        /// <summary>
        /// When set, HideAll unchecks it so the checkbox reflects the hidden state.
        /// </summary>
        public static System.Windows.Controls.CheckBox GlobalEnableCheckBox { get; internal set; }
        /// <summary>
        /// The visibility of <see cref="AssistVisibility"/>.
        /// Will never be set into <see cref="ImageAssistantVisibilities.Hidden"/>
        /// when chaninging <see cref="AssistVisibility"/> via it the setter.
        /// Changed when <see cref="AssistVisibility"/> is set with anything else 
        /// but <see cref="ImageAssistantVisibilities.Hidden"/>.
        /// </summary>
        public ImageAssistantVisibilities VisibleAssistVisibility { get; set; } = ImageAssistantVisibilities.Expanded;
        /// <summary>
        /// The <see cref="GridSplitter"/> between
        /// <see cref="AssistGuiColumn"/> and the column on it's left.
        /// </summary>
        GridSplitter AssistGridSplitter { get; set; }
        SolteLor.ImageGroup.ImageGroup AssistantImageGroup { get; set; }
        /// <summary>
        /// Thw user control.
        /// </summary>
        #region public AssistantUserControl
        public UserControl_ImageAssistant AssistantUserControl { get; private set; }
        #endregion public AssistantUserControl
        /// <summary>
        /// Swaps a new user control into assistantGrid, applies the current state to the outer
        /// layout, then subscribes the layout update to later state changes.
        /// </summary>
        public void Init(Grid mainGrid, Grid assistantGrid, GridSplitter gridSplitter, SolteLor.ImageGroup.ImageGroup imageGroup, Func<GmTightening> getSelectedTightening)
        {
            // InitActive is true for the whole body, so code reached from the state changes below
            // can tell that setup is running.
            InitActive = true;
            Exit();
            MainGrid = mainGrid;
            AssistGridSplitter = gridSplitter;
            AssistantImageGroup = imageGroup;
            AssistantUserControl = new UserControl_ImageAssistant(this, getSelectedTightening);
            assistantGrid.Children.Clear();
            assistantGrid.Children.Add(AssistantUserControl);
            // With auto-expand, the assistant starts shrunk and expands on demand; a globally
            // disabled (hidden) assistant stays hidden.
            if (AssistantUserControl.AssistAutoExpand && AssistVisibility != ImageAssistantVisibilities.Hidden) AssistVisibility = ImageAssistantVisibilities.Shrunk;
            // Applying Shrunk first sets AssistIsExpanded to false, which the Hidden branch does
            // not do; the second call then applies the real state, e.g. Hidden ends with width 0
            // and collapsed reference columns.
            UpdateExternalGui(ImageAssistantVisibilities.Shrunk);
            UpdateExternalGui(AssistVisibility);
            // Subscribed after the two direct calls, so the state assignment above is laid out
            // only by those calls and not by this handler too.
            VisibilityChanged_EventHandler += ImageAssistVisibilityCanged;
            InitActive = false;
        }

        /// <summary>
        /// Globally enables <see cref="UserControl_ImageAssistant"/> and expands all.
        /// </summary>
        /// <param name="enable"></param>
        public static void GlobalEnable(bool? enable)
        {
            // Null from a three-state checkbox counts as false and hides every panel.
            IsEnabled = enable == true;
            if (enable == true)
                ExpandAll();
            else
                HideAll();
        }
        public static void HideAll()
        {
            // Each Hide raises that instance's event, so every initialized panel collapses its own
            // column.
            AssistControlList.ForEach(c => c.Hide());
            if (GlobalEnableCheckBox != null) GlobalEnableCheckBox.IsChecked = false;
        }
        public static void ShrinkAll()
        {
            AssistControlList.ForEach(c => c.Shrink());
        }
        public static void ExpandAll()
        {
            AssistControlList.ForEach(c => c.Expand());
        }
        public void Exit()
        {

        }
        /// <summary>
        /// True only while Init runs.
        /// </summary>
        public bool InitActive { get; private set; }
        void ImageAssistVisibilityCanged(object sender, VisibilityChangedEventArgs e)
        {
            UpdateExternalGui(e.To);
        }
        /// <summary>
        /// Updates properties in the GUI outside the UserControl_ImageAssistant.
        /// E.g changes of <see cref="DataGridColumn"/> visibilities.
        /// </summary>
        /// <param name="v"></param>
        void UpdateExternalGui(ImageAssistantVisibilities v)
        {
            // Each state sets splitter visibility and column size; Hidden and Expanded also switch
            // the reference columns, while Shrunk leaves them as they are.
            switch (v)
            {
                case ImageAssistantVisibilities.Hidden:
                    if (AssistGridSplitter != null)
                        AssistGridSplitter.Visibility = Visibility.Collapsed;
                    // MinWidth is cleared before Width, since a remaining MinWidth would keep the
                    // column wider than the 0 or 40 width set next.
                    AssistGuiColumn.MinWidth = 0;
                    AssistGuiColumn.Width = GridLength0;
                    AssistRefColumns.ForEach(c => c.Visibility = Visibility.Collapsed);
                    break;
                case ImageAssistantVisibilities.Shrunk:
                    if (AssistGridSplitter != null)
                        AssistGridSplitter.Visibility = Visibility.Collapsed;
                    AssistGuiColumn.MinWidth = 0;
                    // Shrunk keeps a 40-wide strip instead of removing the column.
                    AssistGuiColumn.Width = GridLengthShrunk;                              
                    AssistantUserControl.AssistIsExpanded = false;
                    break;
                case ImageAssistantVisibilities.Expanded:
                    if (AssistGridSplitter != null)
                        AssistGridSplitter.Visibility = Visibility.Visible;
                    // Restores the size saved when AssistGuiColumn was assigned or when the state
                    // last left Expanded.
                    AssistGuiColumn.MinWidth = ExpandedGuiColumnMinWidth;
                    AssistGuiColumn.Width = ExpandedGuiColumnWidth;
                    AssistRefColumns.ForEach(c => c.Visibility = Visibility.Visible);
                    AssistantUserControl.AssistIsExpanded = true;
                    break;
                
            }
        }
        /// <summary>
        /// Hides this <see cref="AssistControl"/> instance.
        /// </summary>
        public void Hide()
        {
            AssistVisibility = ImageAssistantVisibilities.Hidden;
        }
        /// <summary>
        /// Shrinks this <see cref="AssistControl"/> instance.
        /// </summary>
        public void Shrink([CallerMemberName] string propertyName = "",[CallerFilePath] string file = "",[CallerLineNumber] int line = 0)
        {
            AssistVisibility = ImageAssistantVisibilities.Shrunk;
        }
        /// <summary>
        /// Expands this <see cref="AssistControl"/> instance.
        /// </summary>
        public void Expand()
        {
            AssistVisibility = ImageAssistantVisibilities.Expanded;
        }

        internal void UpdateVisibilityInAllMenus(ImageAssistantVisibilities from, ImageAssistantVisibilities to)
        {
            // Runs after the new state is stored but before the event reaches the layout handler,
            // so the column still has its expanded size and can be saved; with no column it falls
            // back to one star and a minimum width of 50.
            if (from == ImageAssistantVisibilities.Expanded)
            {
                ExpandedGuiColumnWidth = AssistGuiColumn?.Width ?? GridLengthStar;
                ExpandedGuiColumnMinWidth = AssistGuiColumn?.MinWidth ?? 50;
            }
            // IsExpanded depends only on the target state, e.g. Shrunk to Expanded gives true and
            // Expanded to Hidden gives false.
            var e = new VisibilityChangedEventArgs()
            {
                From = from,
                To = to,
                IsExpanded = to == ImageAssistantVisibilities.Expanded
            };
            // Handlers run in subscription order: the one passed to the constructor, then the
            // layout handler added by Init.
            VisibilityChanged_EventHandler?.Invoke(this, e);
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The caller's member name becomes the property name, so setters can call it without
        /// arguments.
        /// </summary>
        internal void NotifyPropertyChanged([CallerMemberName] string propertyName = "") 
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion INotifyPropertyChanged

        #region GridLength

        /// <summary>
        /// Each access creates a new value; 0 removes the column's width and 40 is the shrunk
        /// width.
        /// </summary>
        static GridLength GridLength0 => new GridLength(0);
        static GridLength GridLengthShrunk => new GridLength(40);
        /// <summary>
        /// Parsing "*" yields one star, the proportional width used when there is no column to save
        /// from.
        /// </summary>
        static GridLength GridLengthStar => (GridLength)new GridLengthConverter().ConvertFromString("*");

        #endregion GridLength
    }
}
