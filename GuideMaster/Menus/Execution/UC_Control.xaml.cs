/*
 * Code-behind for the execution control panel. It makes itself its own DataContext so the XAML
 * binds to the button-enabled flags, status text and style, and tool-combo text brush declared
 * here, each of which raises PropertyChanged only when its value changes. Every XAML event handler
 * passes its sender and arguments on to Global.menuExecution, so the logic lives there and this
 * class mainly holds bindable state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuideMaster.Menus.Execution
{
    public partial class UserControl_Control : UserControl, INotifyPropertyChanged
    {
        #region GlobalSettings
        /// <summary>
        /// Read through on each access, so bindings see whatever object Global.settings holds when
        /// they evaluate.
        /// </summary>
        public Settings GlobalSettings => Global.settings;
        #endregion GlobalSettings
        /// <summary>
        /// The context menu lives in the resources of the grid inside the border, where x:Name
        /// creates no field.
        /// </summary>
        public ContextMenu ParameterContextMenu => (ContextMenu)((Grid)((Border)Content).Child).Resources["ParameterContextMenu"];
        #region GUI bindings

        #region IsOnlineGui
        /// <summary>
        /// Starts false; the setter below notifies only on a real change.
        /// </summary>
        bool _isOnlineGui = false;
        public bool IsOnlineGui
        {
            get { return _isOnlineGui; }
            set
            {
                if (value != _isOnlineGui)
                {
                    _isOnlineGui = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion IsOnlineGui
        #region StartExecutionButtonIsEnabled
        /// <summary>
        /// Start begins enabled while Stop and Skip begin disabled, until the execution menu
        /// changes them.
        /// </summary>
        bool _startExecutionButtonIsEnabled = true;
        public bool StartExecutionButtonIsEnabled
        {
            get { return _startExecutionButtonIsEnabled; }
            set
            {
                if (value != _startExecutionButtonIsEnabled)
                {
                    _startExecutionButtonIsEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion StartExecutionButtonIsEnabled
        #region StopExecutionButtonIsEnabled
        bool _stopExecutionButtonIsEnabled = false;
        public bool StopExecutionButtonIsEnabled
        {
            get { return _stopExecutionButtonIsEnabled; }
            set
            {
                if (value != _stopExecutionButtonIsEnabled)
                {
                    _stopExecutionButtonIsEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion StopExecutionButtonIsEnabled
        #region SkipTighteningButtonIsEnabled
        bool _skipTighteningButtonIsEnabled = false;
        public bool SkipTighteningButtonIsEnabled
        {
            get { return _skipTighteningButtonIsEnabled; }
            set
            {
                if (value != _skipTighteningButtonIsEnabled)
                {
                    _skipTighteningButtonIsEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion SkipTighteningButtonIsEnabled
        #region ExecutionStatusText
        string _executionStatusText;
        public string ExecutionStatusText
        {
            get { return _executionStatusText; }
            set
            {
                if (value != _executionStatusText)
                {
                    _executionStatusText = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion ExecutionStatusText
        #region ExecutionStatusStyle
        Style _executionStatusStyle;
        public Style ExecutionStatusStyle
        {
            get { return _executionStatusStyle; }
            set
            {
                // Style is compared by reference, so assigning a different Style instance notifies
                // even if its setters match.
                if (value != _executionStatusStyle)
                {
                    _executionStatusStyle = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion ExecutionStatusStyle
        #region ExecutionToolsComboPreTextForeground
        SolidColorBrush _executionToolsComboPreTextForeground;
        public SolidColorBrush ExecutionToolsComboPreTextForeground
        {
            get { return _executionToolsComboPreTextForeground; }
            set
            {
                // Brushes are compared by reference too: a new SolidColorBrush with the same color
                // still raises PropertyChanged.
                if (value != _executionToolsComboPreTextForeground)
                {
                    _executionToolsComboPreTextForeground = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion ExecutionToolsComboPreTextForeground

        #endregion GUI bindings

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The caller's member name fills propertyName, so each setter reports its own property.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion PropertyChanged

        public UserControl_Control()
        {
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads resolve against this control at once.
            DataContext = this;
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
        }

        /// <summary>
        /// This and each handler below pass sender and arguments straight to Global.menuExecution,
        /// which has to be set before the control raises events; the sender stays the element
        /// inside this control.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Global.menuExecution.Border_SizeChanged(sender, e);
        }

        private void StartExecution_Click(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.StartExecution_Click(sender, e);
        }

        private void StopExecution_Click(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.StopExecution_Click(sender, e);
        }

        private void SkipTightening_Click(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.SkipTightening_Click(sender, e);
        }

        private void ExecutionToolsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Global.menuExecution.ExecutionToolsCombo_SelectionChanged(sender, e);
        }

        private void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.menuExecution.Content_MouseLeftButtonDown(sender, e);
        }

        private void LookButton_PreviewClick(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.LookButton_PreviewClick(sender, e);
        }
    }
}
