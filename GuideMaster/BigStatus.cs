/*
 * Drives a resizable status window shown beside a running execution. It holds bindable texts, font
 * sizes, row visibilities, a brush and progress values, and a BigStatus_UserControl displays them
 * with this object as its DataContext. Open builds the window on the given dispatcher from saved
 * dimensions. Later calls (UpdateStatus, UpdateStep, UpdateTightening, UpdateSequenceElement)
 * change the properties; the dispatched ones act only while a window exists. The window reference
 * is static, so all instances share one window. When it closes, BigStatusClosed writes its
 * geometry back to the global settings and returns the assist display to the execution menu's
 * control.
 */
namespace GuideMaster
{

    #region Using

    using GuideMaster.ImageAssistant;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;

    #endregion Using

    public class BigStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Why the window closed. BigStatusClosed turns Unknown into Titlebar, and ReDrawAll is
        /// told whether the reason is anything other than Titlebar.
        /// </summary>
        internal enum CloseReason { Unknown, Titlebar, Animation, Open, Other }

        /// <summary>
        /// Starts as Unknown. Because it is internal, other code can set it before the window
        /// closes; BigStatusClosed only overwrites Unknown.
        /// </summary>
        internal CloseReason closeReason = CloseReason.Unknown;

        /// <summary>
        /// Static, so every BigStatus instance sees and replaces the same window, and null means
        /// none is shown. Open closes any existing one first.
        /// </summary>
        private static MsgBoxDialog.MsgBox? box = null;

        /// <summary>
        /// Dispatcher used with Invoke for window work and most property updates. Only the
        /// three-argument constructor sets it, so Open, Close and the dispatched updates need an
        /// instance built that way.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;

        /// <summary>
        /// Source of the error and okay brushes that UpdateStatus maps Red and Green to.
        /// </summary>
        private SolteLor.ProgramVariants programVariants;

        /// <summary>
        /// Created in Open. CloseDelayed and BigStatusClosed read controls from it, so they depend
        /// on Open having run.
        /// </summary>
        private BigStatus_UserControl? bigStatusUserControl;

        /// <summary>
        /// Taken from the user control in Open and made the global current assist control. It is
        /// removed from AssistControl.AssistControlList when the window closes.
        /// </summary>
        private AssistControl assistControl;
        
        #region private Fields binding
        private string _tighteningNme;

        private string _elementType;

        private string _batchText;

        private string _minTorqueText;

        private string _targetTorqueText;

        private string _maxTorqueText;

        private string _minAngleText;

        private string _targetAngleText;

        private string _maxAngleText;

        private int _targetFontSizeTorque;

        private FontWeight _targetFontWeightTorque;

        private int _targetFontSizeAngle;

        private FontWeight _targetFontWeightAngle;

        private int _statusFontSizeTorque;

        private FontWeight _statusFontWeightTorque;

        private int _statusFontSizeAngle;

        private FontWeight _statusFontWeightAngle;

        private Visibility _torqueRowVisibility;

        private Visibility _angleRowVisibility;

        private Visibility _tighteningVisibility;

        private double _progressMaximum;

        private double _progressValue;

        private string _infoText;

        private string _torqueText;

        private string _angleText;

        private SolidColorBrush _statusBrush;
        #endregion

        /// <summary>
        /// True while the shared window exists, whichever instance opened it.
        /// </summary>
        public bool IsOpen => box != null;

        public Window? BoxWindow => box?.BoxWindow;

        #region public properties for binding
        /// <summary>
        /// Each bindable property below uses the same pattern. The setter stores the value and
        /// raises PropertyChanged with its own name only when the value differs, so repeated
        /// updates with equal values notify nothing.
        /// </summary>
        public string TighteningName
        {
            get { return this._tighteningNme; }
            set
            {
                if (value != this._tighteningNme)
                {
                    this._tighteningNme = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string ElementType
        {
            get { return this._elementType; }
            set
            {
                if (value != this._elementType)
                {
                    this._elementType = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string BatchText
        {
            get { return this._batchText; }
            set
            {
                if (value != this._batchText)
                {
                    this._batchText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string MinTorqueText
        {
            get { return this._minTorqueText; }
            set
            {
                if (value != this._minTorqueText)
                {
                    this._minTorqueText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string MinAngleText
        {
            get { return this._minAngleText; }
            set
            {
                if (value != this._minAngleText)
                {
                    this._minAngleText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string TargetTorqueText
        {
            get { return this._targetTorqueText; }
            set
            {
                if (value != this._targetTorqueText)
                {
                    this._targetTorqueText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string TargetAngleText
        {
            get { return this._targetAngleText; }
            set
            {
                if (value != this._targetAngleText)
                {
                    this._targetAngleText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string MaxTorqueText
        {
            get { return this._maxTorqueText; }
            set
            {
                if (value != this._maxTorqueText)
                {
                    this._maxTorqueText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string MaxAngleText
        {
            get { return this._maxAngleText; }
            set
            {
                if (value != this._maxAngleText)
                {
                    this._maxAngleText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The font size and weight pairs below are set together by UpdateFontSizes to stress
        /// either the torque line or the angle line.
        /// </summary>
        public int TargetFontSizeTorque
        {
            get { return this._targetFontSizeTorque; }
            set
            {
                if (value != this._targetFontSizeTorque)
                {
                    this._targetFontSizeTorque = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public FontWeight TargetFontWeightTorque
        {
            get { return this._targetFontWeightTorque; }
            set
            {
                if (value != this._targetFontWeightTorque)
                {
                    this._targetFontWeightTorque = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int TargetFontSizeAngle
        {
            get { return this._targetFontSizeAngle; }
            set
            {
                if (value != this._targetFontSizeAngle)
                {
                    this._targetFontSizeAngle = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public FontWeight TargetFontWeightAngle
        {
            get { return this._targetFontWeightAngle; }
            set
            {
                if (value != this._targetFontWeightAngle)
                {
                    this._targetFontWeightAngle = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int StatusFontSizeTorque
        {
            get { return this._statusFontSizeTorque; }
            set
            {
                if (value != this._statusFontSizeTorque)
                {
                    this._statusFontSizeTorque = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public FontWeight StatusFontWeightTorque
        {
            get { return this._statusFontWeightTorque; }
            set
            {
                if (value != this._statusFontWeightTorque)
                {
                    this._statusFontWeightTorque = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int StatusFontSizeAngle
        {
            get { return this._statusFontSizeAngle; }
            set
            {
                if (value != this._statusFontSizeAngle)
                {
                    this._statusFontSizeAngle = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public FontWeight StatusFontWeightAngle
        {
            get { return this._statusFontWeightAngle; }
            set
            {
                if (value != this._statusFontWeightAngle)
                {
                    this._statusFontWeightAngle = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fixed width exposed for binding. It has no setter and never raises a change.
        /// </summary>
        public double CloseBarWidth => 200;

        /// <summary>
        /// UpdateRows sets the row visibilities from the measure type. Collapsed removes a row from
        /// the layout instead of leaving blank space.
        /// </summary>
        public Visibility TorqueRowVisibility
        {
            get { return this._torqueRowVisibility; }
            set
            {
                if (value != this._torqueRowVisibility)
                {
                    this._torqueRowVisibility = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public Visibility AngleRowVisibility
        {
            get { return this._angleRowVisibility; }
            set
            {
                if (value != this._angleRowVisibility)
                {
                    this._angleRowVisibility = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public Visibility TighteningVisibility
        {
            get { return this._tighteningVisibility; }
            set
            {
                if (value != this._tighteningVisibility)
                {
                    this._tighteningVisibility = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Counts two units per step. The constructor sets it to twice the step count, and each
        /// parameterless UpdateStep adds two.
        /// </summary>
        public double ProgressMaximum
        {
            get { return this._progressMaximum; }
            set
            {
                if (value != this._progressMaximum)
                {
                    this._progressMaximum = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public double ProgressValue
        {
            get { return this._progressValue; }
            set
            {
                if (value != this._progressValue)
                {
                    this._progressValue = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string InfoText
        {
            get { return this._infoText; }
            set
            {
                if (value != this._infoText)
                {
                    this._infoText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string TorqueText
        {
            get { return this._torqueText; }
            set
            {
                if (value != this._torqueText)
                {
                    this._torqueText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string AngleText
        {
            get { return this._angleText; }
            set
            {
                if (value != this._angleText)
                {
                    this._angleText = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Colour chosen by UpdateStatus from ExtendedStatus.TextColor.
        /// </summary>
        public SolidColorBrush StatusBrush
        {
            get { return this._statusBrush; }
            set
            {
                if (value != this._statusBrush)
                {
                    this._statusBrush = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        #endregion public properties for binding

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments. With no subscriber, nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));           
            }
        }

        /// <summary>
        /// Leaves the dispatcher, programVariants and all bindable fields at their defaults; only
        /// the other constructor prepares an instance for Open.
        /// </summary>
        public BigStatus()
        {
        }

        /// <summary>
        /// Sets the progress range and starts with the JNT layout: a bold torque line and a hidden
        /// angle row until a tightening of another type arrives. These sets raise PropertyChanged
        /// on the calling thread, not through the dispatcher.
        /// </summary>
        public BigStatus(SolteLor.ProgramVariants variants, System.Windows.Threading.Dispatcher dispatcher, int steps)
        {
            this.programVariants = variants;
            this.dispatcher = dispatcher;
            // For example, steps = 3 gives a maximum of 6.
            this.ProgressMaximum = steps*2;
            this.ProgressValue = 0;
            this.UpdateFontSizes(MeasureType.GmMeasureType.JNT);
            this.UpdateRows(MeasureType.GmMeasureType.JNT);
        }

        /// <summary>
        /// Replaces any existing window with a new one. The new window is built synchronously on
        /// the dispatcher's thread at Background priority, so the caller waits until it has been
        /// shown.
        /// </summary>
        public void Open()
        {
            MyDebug.MyDbg.WriteLine($"BigStatus.Open()");
            // Closes a window opened by any instance, since box is shared.
            this.Close();
            this.dispatcher.Invoke(() =>
            {
                box = new MsgBoxDialog.MsgBox();
                // Restores the position and size that BigStatusClosed saved when the window last
                // closed.
                box.Width = Global.settings.BigStatusDims.width;
                box.Height = Global.settings.BigStatusDims.height;
                box.Left = Global.settings.BigStatusDims.left;
                box.Top = Global.settings.BigStatusDims.top;
                box.MinWidth = 200;
                box.MinHeight = 200;
                box.FontSize = 70;
                // Hooks BigStatusClosed, which saves the geometry and restores the assist control
                // when the window goes away.
                box.CalledOnClose = this.BigStatusClosed;
                box.CanResize = true;
                // The window stays open beside the running execution; Show returns at once.
                box.DontWaitForButton = true;

                this.bigStatusUserControl = new BigStatus_UserControl(this);
                // Binds the user control to this object, so the property setters above change what
                // it shows.
                this.bigStatusUserControl.DataContext = this;
                // Restores the grid's row and column sizes from settings; BigStatusClosed stores
                // them back with the matching getter.
                SolteLor.Helper.DataGridHelper.SetColumRowSizes(this.bigStatusUserControl.Main_Grid, Global.settings.BigStatusGridSizes);
                box.AddFrameworkElement(this.bigStatusUserControl, "*");
                this.bigStatusUserControl.HorizontalAlignment = HorizontalAlignment.Stretch;

                box.Show();

                // After showing, existing markers are cleared and this window's assist control
                // becomes Global.currentAssistControl. It stays so until BigStatusClosed switches
                // back.
                Global.currentMarkerRepository?.RemoveAllElements();
                this.assistControl = this.bigStatusUserControl.assistControl;
                Global.currentAssistControl = this.assistControl;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Closes the shared window on the dispatcher thread and clears the reference afterwards.
        /// Does nothing when no window exists.
        /// </summary>
        public void Close()
        {
            MyDebug.MyDbg.WriteLine($"BigStatus.Close()");
            if (box != null)
            {
                this.dispatcher.Invoke(() =>
                {
                    box.Close();
                }, System.Windows.Threading.DispatcherPriority.Background);
                
                box = null;
            }
        }

        /// <summary>
        /// Only makes the user control's CloseAnim_StackPanel visible; it does not close the window
        /// itself. Needs Open to have run, since bigStatusUserControl is set there.
        /// </summary>
        public void CloseDelayed()
        {
            MyDebug.MyDbg.WriteLine($"BigStatus.CloseDelayed()");
            this.dispatcher.Invoke(() =>
            {
                this.bigStatusUserControl.CloseAnim_StackPanel.Visibility = Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Copies an ExtendedStatus into the bound texts and colour on the dispatcher thread. Calls
        /// made while no window is open are dropped, not stored for later.
        /// </summary>
        public void UpdateStatus(ExtendedStatus extendedStatus)
        {
            if (box != null)
            {
                this.dispatcher.Invoke(() =>
                {
                    // Red and Green use the program variant's brushes, Gray uses the system gray,
                    // and any other colour falls back to black.
                    SolidColorBrush brush = extendedStatus.TextColor switch
                    {
                        ExtendedStatus.Color.Red => this.programVariants.ErrorBrush,
                        ExtendedStatus.Color.Green => this.programVariants.OkayBrush,
                        ExtendedStatus.Color.Gray => Brushes.Gray,
                        _ => Brushes.Black
                    };

                    this.InfoText = extendedStatus.InfoText;
                    this.TorqueText = extendedStatus.TorqueText;
                    this.AngleText = extendedStatus.AngleText;
                    this.StatusBrush = brush;
                    // Empty when PreText is null or empty. Otherwise it is the localized label, a
                    // space, then PreText; for example, PreText "2" gives the label followed by "
                    // 2".
                    this.BatchText = string.IsNullOrEmpty(extendedStatus.PreText) ? "" : $"{Global.GetLoc("Execution_BigStatus_Tightening")} {extendedStatus.PreText}";
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Hidden keeps the tightening block's space in the layout, unlike Collapsed. Its texts
        /// keep their last values while hidden.
        /// </summary>
        public void HideTightening()
        {
            this.UpdateTightening(null);
            this.TighteningVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// A null element clears the type text instead of throwing.
        /// </summary>
        public void UpdateSequenceElement(SequenceElement element)
        {
            if (element == null)
            {
                this.ElementType = "";
                return;
            }

            this.ElementType = element.ElementTypeString;
        }

        /// <summary>
        /// Fills the six limit texts from a tightening and adjusts fonts and rows to its type. A
        /// null tightening returns at once and changes nothing. Unlike UpdateStatus, it sets the
        /// properties directly without the dispatcher.
        /// </summary>
        public void UpdateTightening(GmTightening tightening)
        {
            string tqMin = "";
            string tqTarget = "";
            string tqMax = "";
            string agMin = "";
            string agTarget = "";
            string agMax = "";
            if (tightening == null)
            {
                return;
            }

            this.UpdateFontSizes(tightening.Type);
            this.UpdateRows(tightening.Type);

            // A JNA tightening leaves the torque texts empty; in the same way, JNT leaves the
            // angle texts empty below.
            if (tightening.Type != MeasureType.GmMeasureType.JNA)
            {
                // A zero limit shows as an empty text. For example, TorqueMin 0 gives "", and
                // TorqueTarget 25 gives "25 " followed by UnitString.
                tqMin = tightening.TorqueMin != 0 ? $"{tightening.TorqueMin} {tightening.UnitString}" : "";
                tqTarget = tightening.TorqueTarget != 0 ? $"{tightening.TorqueTarget} {tightening.UnitString}" : "";
                tqMax = tightening.TorqueMax != 0 ? $"{tightening.TorqueMax} {tightening.UnitString}" : "";
            }

            if (tightening.Type != MeasureType.GmMeasureType.JNT)
            {
                // Angles get a degree sign instead of the unit string; for example, AngleMax 90
                // gives "90 °".
                agMin = tightening.AngleMin != 0 ? $"{tightening.AngleMin} °" : "";
                agTarget = tightening.AngleTarget != 0 ? $"{tightening.AngleTarget} °" : "";
                agMax = tightening.AngleMax != 0 ? $"{tightening.AngleMax} °" : "";
            }

            this.TighteningVisibility = Visibility.Visible;
            this.TighteningName = tightening.Name;
            this.MinTorqueText = tqMin;
            this.TargetTorqueText = tqTarget;
            this.MaxTorqueText = tqMax;
            this.MinAngleText = agMin;
            this.TargetAngleText = agTarget;
            this.MaxAngleText = agMax;
        }

        /// <summary>
        /// JNT and JTA make the torque lines larger and bold, while JNA and JAT do the same for the
        /// angle lines. Any other type keeps the sizes already set.
        /// </summary>
        private void UpdateFontSizes(MeasureType.GmMeasureType type)
        {
            switch (type)
            {
                case MeasureType.GmMeasureType.JNT:
                case MeasureType.GmMeasureType.JTA:
                    this.TargetFontSizeTorque = 45;
                    this.TargetFontWeightTorque = FontWeights.Bold;

                    this.TargetFontSizeAngle = 40;
                    this.TargetFontWeightAngle = FontWeights.Normal;

                    this.StatusFontSizeTorque = 60;
                    this.StatusFontWeightTorque = FontWeights.Bold;

                    this.StatusFontSizeAngle = 50;
                    this.StatusFontWeightAngle = FontWeights.Normal;
                    break;
                case MeasureType.GmMeasureType.JNA:
                case MeasureType.GmMeasureType.JAT:
                    this.TargetFontSizeTorque = 40;
                    this.TargetFontWeightTorque = FontWeights.Normal;

                    this.TargetFontSizeAngle = 45;
                    this.TargetFontWeightAngle = FontWeights.Bold;

                    this.StatusFontSizeTorque = 50;
                    this.StatusFontWeightTorque = FontWeights.Normal;

                    this.StatusFontSizeAngle = 60;
                    this.StatusFontWeightAngle = FontWeights.Bold;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// JNT shows only the torque row, JNA only the angle row, and JTA and JAT show both. Other
        /// types leave visibility unchanged.
        /// </summary>
        private void UpdateRows(MeasureType.GmMeasureType type)
        {
            switch (type)
            {
                case MeasureType.GmMeasureType.JNT:
                    this.AngleRowVisibility = Visibility.Collapsed;
                    this.TorqueRowVisibility = Visibility.Visible;
                    break;
                case MeasureType.GmMeasureType.JNA:
                    this.AngleRowVisibility = Visibility.Visible;
                    this.TorqueRowVisibility = Visibility.Collapsed;
                    break;
                case MeasureType.GmMeasureType.JTA:
                case MeasureType.GmMeasureType.JAT:
                    this.AngleRowVisibility = Visibility.Visible;
                    this.TorqueRowVisibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the progress to an absolute value. Dropped when no window is open.
        /// </summary>
        public void UpdateStep(int step)
        {
            if (box != null)
            {
                this.dispatcher.Invoke(() =>
                {
                    this.ProgressValue = step;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        
        public void UpdateStep()
        {
            if (box != null)
            {
                this.dispatcher.Invoke(() =>
                {
                    // Adds two units, one step's share of ProgressMaximum, in both branches. For
                    // example, three calls from 0 reach 6.
                    this.ProgressValue += this.ProgressValue == 0 ? 2 : 2;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Shows the final status, then fills the progress bar by setting it to ProgressMaximum
        /// truncated to int.
        /// </summary>
        public void SetFinalStatus(ExtendedStatus extendedStatus)
        {
            this.UpdateStatus(extendedStatus);
            this.UpdateStep((int)this.ProgressMaximum);
        }


        /// <summary>
        /// Runs as the window's close callback. A close not marked beforehand in closeReason counts
        /// as a titlebar close.
        /// </summary>
        private void BigStatusClosed()
        {
            if (this.closeReason == CloseReason.Unknown)
            {
                this.closeReason = CloseReason.Titlebar;
            }

            // Geometry is read from the window before box is cleared, and the values are truncated
            // to whole numbers.
            Global.settings.BigStatusDims.left = (int)box.Left;
            Global.settings.BigStatusDims.top = (int)box.Top;
            Global.settings.BigStatusDims.width = (int)box.Width;
            Global.settings.BigStatusDims.height = (int)box.Height;
            Global.settings.BigStatusGridSizes = SolteLor.Helper.DataGridHelper.GetColumRowSizes(this.bigStatusUserControl.Main_Grid);

            // Clearing the static reference makes IsOpen false and turns later dispatched updates
            // into no-ops.
            box = null;
            AssistControl.AssistControlList.Remove(this.assistControl);
            // Hands the assist display back to the execution menu's control and carries over the
            // entry shown in this window. It then redraws that entry, passing false only for a
            // titlebar close.
            Global.currentAssistControl = Global.menuExecution.assistControl;
            Global.currentAssistControl.CurrentAssistEntry = this.assistControl.CurrentAssistEntry;
            Global.currentAssistControl.CurrentAssistEntry?.ReDrawAll(this.closeReason != CloseReason.Titlebar);
        }     
    }
}
