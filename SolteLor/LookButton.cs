/*
 * Defines the public surface of a Button whose glyph content, style and size follow from a
 * ButtonLook value. Every settable property stores its value and then calls Update, so each
 * assignment rebuilds the button from the current Look, Size and Char. The class registers its own
 * direct routed Click and PreviewClick events, which shadow the base Click. A base click raises
 * PreviewClick first and raises Click only when no PreviewClick handler marks it handled.
 * IsBarButton and IsMainButton are recomputed by Update from the numeric range of Look.
 */
using MyDebug;
using AlredorBasics;
using SolteLor.LookButtons;
using System;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SolteLor
{
    // ************************************************************************
    public partial class LookButton : Button
    {
        // ====================================================================
        public enum ButtonLook
        {
            #region main
            /// <summary>
            /// Unset and any look without its own case in Update get the empty content of a new
            /// Button, and OnInitialized skips the left-click menu wiring for Unset.
            /// </summary>
            Unset  = 0,

            Select = 1,
            SelectImage,
            SelectFolder,
            Delete,
            Edit,
            Default,
            Reload,
            Send,
            Skip,
            Read,
            SelectDialog,

            Up,
            Down,
            ToTop,
            ToBottom,

            Copy,
            Cut,
            Paste,
            Import,
            Info,
            Stop,
            Clear,
            CopyElement,
            ShowPreview,
            Add,
            Save,

            /// <summary>
            /// Update counts only values strictly between 1000 and 2000 as bar looks, so
            /// BarStartIndex itself is neither bar nor main; BarSelect is 1001 and BarDefault 1008.
            /// </summary>
            BarStartIndex = 1000,
            BarSelect,
            BarDelete,
            BarEdit,
            BarChar,
            BarTriangle,
            BarDouble,
            BarText,
            BarDefault,

            /// <summary>
            /// Values above 2000 are main looks: MainSave is 2001, and with Size Auto they become
            /// 30 by 30.
            /// </summary>
            MainStartIndex = 2000,
            MainSave,
            MainManual,
            MainInfo,

            /// <summary>
            /// Name the callers use (ButtonType="Menu") for the options button of a bar.
            /// </summary>
            Menu = BarSelect,
            #endregion
        }

        // --------------------------------------------------------------------
        public enum ToolTipMode { 
            /// <summary>
            /// Read only by SetDefaultToolTip during OnInitialized: Auto appends a second line with
            /// the shortcut, NoShortCut keeps just the command text, and Off leaves ToolTip
            /// untouched.
            /// </summary>
            Auto, 
            NoShortCut,
            Off,
        }

        // --------------------------------------------------------------------
        public enum ButtonSize
        {
            /// <summary>
            /// Auto is resolved in Update to Bar for bar looks, Main for main looks and Small
            /// otherwise; BarDouble and BarText ignore this setting.
            /// </summary>
            Auto,
            Bar,
            Small,
            Big,
            BarNarrow,
            Main,
        }

        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        // --------------------------------------------------------------------
        private ToolTipMode _autoToolTip;
        /// <summary>
        /// The default tooltip is built once, in OnInitialized, so a later change runs Update but
        /// does not rebuild a tooltip that already exists.
        /// </summary>
        public ToolTipMode AutoToolTip
        {
            get => _autoToolTip; 
            set
            {
                _autoToolTip = value;
                Update();
            }
        }

        // --------------------------------------------------------------------
        private ButtonLook _look;
        /// <summary>
        /// Setting Look runs Update, which replaces Style, Content, Width and Height; the click and
        /// context menu wiring, however, follow Look as it stands when OnInitialized runs.
        /// </summary>
        public ButtonLook Look
        {
            get => _look;
            set
            {
                _look = value;
                Update();
            }
        }

        // --------------------------------------------------------------------
        private ButtonSize _size;
        public ButtonSize Size
        {
            get => _size; 
            set
            {
                _size = value;
                Update();
            }
        }

        // --------------------------------------------------------------------
        private string _char;
        /// <summary>
        /// Shown as the text of BarChar and BarText and passed to the left part of BarDouble;
        /// because every set rebuilds, assigning Char after Look updates the shown text.
        /// </summary>
        public string Char
        {
            get => _char;
            set
            {
                _char = value;
                Update();
            }
        }

        // --------------------------------------------------------------------
        private bool _contextOnLeftClick = true;
        /// <summary>
        /// Defaults to true and is checked only in OnInitialized: when true, a left click opens
        /// ContextMenu and right-click opening is cancelled.
        /// </summary>
        public bool ContextOnLeftClick
        {
            get => _contextOnLeftClick;
            set
            {
                _contextOnLeftClick = value;
                Update();
            }
        }

        #region Events Click
        // +++++++++++++++++++++++++
        public event RoutedEventHandler Click
        {
            add
            {
                // Handlers attach to this class's own ClickEvent, not to ButtonBase.ClickEvent,
                // and run only when LookButton_BaseClick re-raises a base click.
                AddHandler(ClickEvent, value);
            }
            remove
            {
                RemoveHandler(ClickEvent, value);
            }
        }

        // +++++++++++++++++++++++++
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",                          // string name
            RoutingStrategy.Direct,           // RoutingStrategy routingStrategy
            typeof(RoutedEventHandler),       // Type handlerType
            typeof(LookButton)                // Type ownerType
            );

        // +++++++++++++++++++++++++
        /// <summary>
        /// Raise the click event additionally in this control.
        /// This has to be used instead of RaiseEvent(myArgs, myControl).
        /// That would lead to a runtime exception.
        /// </summary>
        /// <returns>true if handled, false if not</returns>
        private bool RaiseClickEvent() 
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(ClickEvent);
            // With Direct routing only handlers on this element run, and any of them setting
            // Handled is read back as the result.
            RaiseEvent(eventArgs);
            return eventArgs.Handled;
        }
        #endregion

        #region Various props and events

        // +++++++++++++++++++++++++
        public event RoutedEventHandler PreviewClick
        {
            add
            {
                AddHandler(PreviewClickEvent, value);
            }
            remove
            {
                RemoveHandler(PreviewClickEvent, value);
            }
        }

        // +++++++++++++++++++++++++
        public static readonly RoutedEvent PreviewClickEvent = EventManager.RegisterRoutedEvent(
            "PreviewClick",                   // string name
            RoutingStrategy.Direct,           // RoutingStrategy routingStrategy
            typeof(RoutedEventHandler),       // Type handlerType
            typeof(LookButton)                // Type ownerType
            );

        // +++++++++++++++++++++++++
        /// <summary>
        /// This has to be used instead of RaiseEvent(myArgs, myControl).
        /// That would lead to a runtime exception.
        /// </summary>
        /// <returns>true if handled, false if not</returns>
        private bool RaisePreviewClickEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(PreviewClickEvent);
            // Callers stop when a PreviewClick handler sets Handled, which lets a listener veto
            // both Click and the opening of the menu.
            RaiseEvent(eventArgs);
            return eventArgs.Handled;
        }
        #endregion

        // +++++++++++++++++++++++++
        internal bool IsBarButton { get; set; }

        // +++++++++++++++++++++++++
        internal bool IsMainButton { get; set; }

        // +++++++++++++++++++++++++
        internal Action ExportAction { get; set; }

        // +++++++++++++++++++++++++
        internal Action ImportAction{ get; set; }

        // +++++++++++++++++++++++++
        internal Action ColumnAction { get; set; }
    }
}
