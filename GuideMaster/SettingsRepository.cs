/*
 * Holds the application's persisted settings and moves them between the live UI and an XML file.
 * Settings is a property bag serialized by XmlSerializer, with nested PdfSettings, TcpIpSettings
 * and WindowInfo objects; many of its properties raise PropertyChanged on a real change.
 * SettingsRepository owns one Settings instance. Save first copies the current control state from
 * Global into it and then writes the file. Load replaces the instance with the file's contents or
 * with defaults, then fills in window sizes and values the file lacked.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace GuideMaster
{
    /// <summary>
    /// Every public read/write property and public field not marked XmlIgnore becomes an element in
    /// the settings file. A property missing from the file keeps whatever the constructor and
    /// initializers gave it.
    /// </summary>
    [Serializable]
    public class Settings : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _autoConnect;

        public int ConnectedDeviceType { get; set; }
        public bool AdminModeActive { get; set; } = false;
        public bool ProOption { get; set; } = false;

        public enum ConnectionPorts { Single, Multi, Setup }
        public ConnectionPorts ConnectionPortType { get; set; } = ConnectionPorts.Multi;

        public bool EnableFixingDetection { get; set; }
        public bool EnableMultiplier { get; set; }
        /// <summary>
        /// The notifying setters here all follow one pattern: store the value and raise
        /// PropertyChanged only when it differs from the current one. Assigning the current value
        /// raises nothing.
        /// </summary>
        public bool AutoConnect { get => _autoConnect; set { 
                if (value != _autoConnect) {
                    _autoConnect = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool _retryAfterFail;
        private bool _retryWithDialog;
        private bool _barcodeActive;

        public bool RetryAfterFail {
            get => _retryAfterFail;
            set
            {
                if (value != _retryAfterFail)
                {
                    _retryAfterFail = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        public bool RetryWithDialog
        {
            get => _retryWithDialog;
            set
            {
                if (value != _retryWithDialog)
                {
                    _retryWithDialog = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        public bool AskForDelete { get; set; }
        public bool BarcodeActive
        {
            get => _barcodeActive;
            set
            {
                if (value != _barcodeActive)
                {
                    _barcodeActive = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        public int BarcodeType { get; set; }
        public string HostName { get; set; }
        public string HostIp { get; set; }
        public string VxHostIp { get; set; }
        public string HostPort{ get; set; }
        public string BluetoothComPort { get; set; }
        public string GuiLanguage { get; set; }
        public MeasureUnit.GmUnit GuiUnit { get; set; }
        public int TighteningType { get; set; }
        public int TighteningMode { get; set; }
        public int ExecutionTab { get; set; }
        public int ElementTypeTab { get; set; }
        public MenuNumbers SelectedMenu { get; set; }
        public WindowInfo WindowDims { get; set; }
        public WindowInfo Window2Dims { get; set; }
        /// <summary>
        /// Not written to the file, so after Load it is null until AddWinDims recomputes it
        /// relative to WindowDims.
        /// </summary>
        [XmlIgnore]
        public WindowInfo WizardWindowDims { get; set; }
        public WindowInfo BigStatusDims { get; set; }
        public bool OpenWizardOnStartup { get; set; }
        public bool RawDetails { get; set; }
        public bool ShowDetailWindow { get; set; }
        public bool HandleExecStop { get; set; }
        public bool UseExecutionParameterObject { get; set; }
        public bool UseExecutionParameterWorker { get; set; }
        public string ToolsColumnOrder { get; set; }
        public string TighteningsColumnOrder { get; set; }
        public string JobsColumnOrder { get; set; }
        public string ResultsColumnOrder { get; set; }
        public string OfflineColumnOrder { get; set; }
        public string SequenceElementsColumnOrder { get; set; }
        public string SequenceColumnOrder { get; set; }
        public string ExecutionElementsColumnOrder { get; set; }
        public string ExecutionElementsVisibility { get; set; }
        public string OfflineColumnVisibility { get; set; }
        public string ToolsColumnVisibility { get; set; }
        public string TighteningsColumnVisibility { get; set; }
        public string JobsColumnVisibility { get; set; }
        public string ResultsColumnVisibility { get; set; }

        public string SynonymPass { get; set; }
        public string SynonymFail { get; set; }
        public int SelectedSettingsTab { get; set; }
        public string LicenseFile { get; set; }
        public string StationId { get; set; }
        private bool _autoExportCentral;
        private bool _autoExportCentralSeqXml;
        private bool _autoExportCentralSeqPdf;
        private ExportFormat _autoExportFormat;
        private string _autoExportFolder;
        private string _autoExportFolderSeq;
        private string _autoExportFolderPdf;
        /// <summary>
        /// Internal field: other code in the assembly can write it directly, which skips the
        /// notification raised by the AutoExportPatternPdf setter. Its initial value matches the
        /// other two patterns.
        /// </summary>
        internal string _autoExportPatternPdf = "%N_%D_%T";
        public bool AutoExportCentral
        {
            get => _autoExportCentral;
            set
            {
                if (value != _autoExportCentral)
                {
                    _autoExportCentral = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        public bool AutoExportCentralSeqXml
        {
            get => _autoExportCentralSeqXml;
            set
            {
                if (value != _autoExportCentralSeqXml)
                {
                    _autoExportCentralSeqXml = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        public bool AutoExportCentralSeqPdf
        {
            get => _autoExportCentralSeqPdf;
            set
            {
                if (value != _autoExportCentralSeqPdf)
                {
                    _autoExportCentralSeqPdf = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// AutoExportFormatInt converts through these explicit numbers, so changing them changes
        /// which format a given int selects.
        /// </summary>
        public enum ExportFormat { XML = 0, JSON = 1, CSV = 2 }
        public ExportFormat AutoExportFormat {
            get { return _autoExportFormat; }
            set { if (value != _autoExportFormat) {  _autoExportFormat = value; this.NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Not written to the file. It goes through AutoExportFormat, so the change notification
        /// carries the name AutoExportFormat, not AutoExportFormatInt. For example, setting 2
        /// selects CSV; an int outside 0–2 is cast and stored as it is, and GetSuffix then yields
        /// ".txt".
        /// </summary>
        [XmlIgnore]
        public int AutoExportFormatInt { 
            get { return (int)AutoExportFormat; } 
            set { AutoExportFormat = (ExportFormat)value; }
        }

        public string AutoExportFolder {
            get => _autoExportFolder;
            set { if (value != _autoExportFolder) { _autoExportFolder = value; this.NotifyPropertyChanged(); } }
        }
        public string AutoExportFolderSeq {
            get => _autoExportFolderSeq;
            set { if (value != _autoExportFolderSeq) { _autoExportFolderSeq = value; this.NotifyPropertyChanged(); } }
        }
        public string AutoExportFolderPdf
        {
            get => _autoExportFolderPdf;
            set { if (value != _autoExportFolderPdf) { _autoExportFolderPdf = value; this.NotifyPropertyChanged(); } }
        }
        // Name, date and time to the second: successive exports do not overwrite each other.
        public string AutoExportPattern { get; set; } = "%N_%D_%T";
        public string AutoExportPatternSeq { get; set; } = "%N_%D_%T";
        public string AutoExportPatternPdf { 
            get => _autoExportPatternPdf;
            set
            {
                if (value != _autoExportPatternPdf) { 
                    _autoExportPatternPdf = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// For these nullable menu flags, null means the element was absent from the file;
        /// SetMissingValues turns that null into true after a load.
        /// </summary>
        public bool? MenuControllerSetup { get; set; }
        public bool? MenuWorkerGuidance { get; set; }
        public bool? MenuExecution { get; set; }
        private bool? _menuExecutionOffline;
        public bool? MenuExecutionOffline { get => _menuExecutionOffline; set { if (value != _menuExecutionOffline) { _menuExecutionOffline = value; this.NotifyPropertyChanged(); } } }
        /// <summary>
        /// Starts true. Writing this internal field directly skips the notification the property
        /// raises.
        /// </summary>
        internal bool _menuExecutionSelectTool = true;
        public bool MenuExecutionSelectTool { get => _menuExecutionSelectTool; set { if (value != _menuExecutionSelectTool) { _menuExecutionSelectTool = value; this.NotifyPropertyChanged(); } } }

        /// <summary>
        /// Tightenings, Sequences and Jobs start true, so a file without them keeps true. Curve
        /// starts null and becomes true through SetMissingValues or GetDefaultSettings.
        /// </summary>
        private bool? _menuExecutionTightenings = true, _menuExecutionSequences = true, _menuExecutionJobs = true, _menuExecutionCurve;
        public bool? MenuExecutionTightenings { get => _menuExecutionTightenings; set { if (value != _menuExecutionTightenings) { _menuExecutionTightenings = value; this.NotifyPropertyChanged(); } } }
        public bool? MenuExecutionSequences { get => _menuExecutionSequences; set { if (value != _menuExecutionSequences) { _menuExecutionSequences = value; this.NotifyPropertyChanged(); } } }
        public bool? MenuExecutionJobs { get => _menuExecutionJobs; set { if (value != _menuExecutionJobs) { _menuExecutionJobs = value; this.NotifyPropertyChanged(); } } }
        public bool? MenuExecutionCurve { get => _menuExecutionCurve; set { if (value != _menuExecutionCurve) { _menuExecutionCurve = value; this.NotifyPropertyChanged(); } } }

        public bool KeyboardSend { get; set; }
        public string KeyboardFormat { get; set; }
        public string KeyboardProgram { get; set; }
        public enum KeyboardSendTypes { IoAndNio, IoOnly }
        public KeyboardSendTypes KeyboardSendType { get; set; }
        public enum DmsTitleMode { Standard, TextValue, TextText, BothBoth };
        public DmsTitleMode TitleMode { get; set; }
        public string WrenchLockedText { get; set; }
        public string LastUsedComPortWrench { get; set; }
        public string LastUsedComPortBase { get; set; }
        public string LastUsedComPortRf { get; set; }
        public string SortInfoTools { get; set; }
        public string SortInfoTightenings { get; set; }
        public string SortInfoJobs { get; set; }
        public string SortInfoJobEntries { get; set; }
        public string SortInfoSequences { get; set; }
        public string SortInfoSequenceEntries { get; set; }
        public string SortInfoExecutionTightenings { get; set; }
        public string SortInfoExecutionSequences { get; set; }
        public string SortInfoExecutionJobs { get; set; }
        public string SortInfoExecutionOffline { get; set; }
        public string SortInfoDatabase { get; set; }
        public string TighteningsGridSizes { get; set; }
        public string SequencesGridSizes { get; set; }
        public string ExecutionGridSizes { get; set; }
        public string BigStatusGridSizes {  get; set; }

        public bool EnableRalreTro { get; set; }

        internal bool _imageAssistantEnabled;
        /// <summary>
        /// Unlike the other change-checked setters, this one raises no PropertyChanged. It forwards
        /// the new value to AssistControl.GlobalEnable instead, which also happens when
        /// XmlSerializer sets a true value during Load.
        /// </summary>
        public bool ImageAssistantEnabled { 
            get => _imageAssistantEnabled;
            set
            {
                if (value != _imageAssistantEnabled)
                {
                    _imageAssistantEnabled = value;
                    ImageAssistant.AssistControl.GlobalEnable(value);
                }
            }
        }

        public bool ImageAssistantAutoExpand { get; set; }

        public string LastImageAssistPath { get; set; }

        public bool ImageAssistantTighteningsIsExpanded { get; set; } = true;
        public bool ImageAssistantSequencesIsExpanded { get; set; } = true;
        public bool ImageAssistantExecutionIsExpanded { get; set; } = true;
        public bool ImageAssistantBigStatusIsExpanded { get; set; } = true;

        public bool EnableRalreTroTestGui { get; set; }
        public bool SendKeepAlive { get; set; }
        public string DebugWindowInfo { get; set; }
        public enum UsedVxPort { AB, ABC, C}
        public UsedVxPort UsedVxPorts { get; set; }
        public bool ShowDataTransferXml { get; set; }
        public bool ShowDataTransferTel { get; set; }
        public bool ShowKeepAlive { get; set; }
        /// <summary>
        /// The initializer means a file without a Pdf element still yields a PdfSettings filled
        /// with its own defaults, not null.
        /// </summary>
        public PdfSettings Pdf { get; set; } = new PdfSettings();
        /// <summary>
        /// A null CurveTime after loading is the signal SetMissingValues uses to apply all the
        /// curve defaults together.
        /// </summary>
        public double? CurveTime { get; set; }
        public GuideMaster.Diagram.DiagramBase.AutoScaleMode CurveAutoScale { get; set; }
        public bool CurveGrid { get; set; }
        public bool CurveLimits { get; set; }
        public bool CurveDots { get; set; }
        public bool CurveMulti { get; set; }
        private bool _bigStatus;
        public bool BigStatus { get => _bigStatus; set { if (value != _bigStatus) { _bigStatus = value; NotifyPropertyChanged(); } } }
        public MenuExecution.DiagramVariant CurveVariant { get; set; }
        /// <summary>
        /// Not saved: every new Settings, including one built by Load, gets a fresh GuiControl with
        /// EnableSequenceSaveElements false.
        /// </summary>
        [XmlIgnore]
        public GuiControl Gui { get; set; } = new GuiControl();
        /// <summary>
        /// As with Pdf, a missing TcpIp element leaves this default instance in place, with
        /// SerNumPrefix true.
        /// </summary>
        public TcpIpSettings TcpIp { get; set; } = new TcpIpSettings();
        public int KeyboardSendMode { get; set; }
        public bool FullFrameMode { get; set; }
        public bool TabSelectsTexts { get; set; }
        public int LastExecutionToolId { get; set; }
        public MenuDevices_Bluetooth.BluetoothTransferMode BluetoothTransferMode { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass nothing. If
        /// no handler is attached, nothing happens.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Maps a format to a file extension. For example, JSON gives ".json", and any value
        /// outside the three named members, such as (ExportFormat)5, gives ".txt".
        /// </summary>
        public static string GetSuffix(ExportFormat format)
        {
            switch (format)
            {
                case ExportFormat.XML: return ".xml";
                case ExportFormat.JSON: return ".json";
                case ExportFormat.CSV: return ".csv";
                default: return ".txt";
            }
        }

    }

    public class GuiControl
    {
        public bool EnableSequenceSaveElements { get; set; }
    }

    public class TcpIpSettings
    {
        public bool SerNumPrefix { get; set; } = true;
        public string IpAddress { get; set; }
        public string PortNumber { get; set; }
    }

    /// <summary>
    /// The initializers are the effective defaults both for new settings and for files that omit an
    /// element. FrameSize starts at Medium, and PageFormat starts at its enum's zero value.
    /// </summary>
    public class PdfSettings
    {
        public bool EnableTitle { get; set; } = true;
        public bool EnableSignature { get; set; } = false;
        public bool EnableUserName { get; set; } = false;
        public bool EnableLogo { get; set; } = true;
        public bool EnableSignatureMark { get; set; } = false;
        public bool EnableDate { get; set; } = true;
        public bool EnableFooter { get; set; } = true;
        public bool ShowPageNumbers { get; set; } = true;
        public string TitleText { get; set; }
        public string FooterText { get; set; }
        public string LogoFile { get; set; }
        public string SignatureMarkFile { get; set; }
        public ComboFrameSize.FrameSize FrameSize { get; set; } = ComboFrameSize.FrameSize.Medium;
        public bool ShowStationId { get; set; } = false;
        public string Language { get; set; }
        public ComboPageFormat.PageFormat PageFormat { get; set; }
        public bool ShowNumberColumn { get; set; } = true;
        public bool ShowTargetColumn { get; set; } = true;
        public bool ShowLimitsColumns { get; set; } = true;
        public bool ShowTimeColumn { get; set; }
        public bool ShowTimeSpanColumn { get; set; }
        public bool ShowUnits { get; set; } = true;
        public bool ShowElementsTightening { get; set; } = true;
        public bool ShowElementsAction { get; set; } = true;
        public bool ShowElementsText { get; set; } = true;
        public bool ShowElementsWait { get; set; } = true;
        public bool ShowElementsCondition { get; set; }
        public bool ShowElementsDialog { get; set; }
        public bool ShowDocumentMenuBar { get; set; } = true;
        public bool ShowDocumentToolBar { get; set; }
        public bool ShowPdfAfterExport { get; set; } = true;
        public bool ShowCustomParams { get; set; } = true;
        public bool ShowUnusedCustomParams { get; set; }
        public bool ShowOverallResult { get; set; } = true;
    }

    /// <summary>
    /// These are public fields, not properties; XmlSerializer writes public fields too, so all five
    /// are saved. PreSave casts the main window's double coordinates to int when filling them.
    /// </summary>
    public class WindowInfo
    {
        public int left;
        public int top;
        public int width;
        public int height;
        public System.Windows.WindowState state;
    }

    public class SettingsRepository
    {
        /// <summary>
        /// Load and a failed load both replace this object. Code holding the old reference, or
        /// handlers attached to its PropertyChanged, will not see the new values.
        /// </summary>
        public Settings settings;

        public SettingsRepository()
        {
            settings = new Settings();
        }

        /// <summary>
        /// Clears the pass and fail synonyms to empty strings and turns the barcode off, raising
        /// PropertyChanged if it was on. Nothing is saved here.
        /// </summary>
        public void DisableAllProSettings()
        {
            settings.ProOption = false;
            settings.SynonymPass = settings.SynonymFail = "";
            settings.BarcodeActive = false;
        }

        /// <summary>
        /// Reads from the Global UI objects, so all of them must exist before Save is called. Both
        /// checkboxes must also have a definite state, because .Value on a null IsChecked throws.
        /// </summary>
        private void PreSave()
        {
            SolteLor.Helper.DataGridHelper.UpdateInfos();

            settings.EnableFixingDetection = Global.menuSettings.EnableFixingDetection.IsChecked.Value;
            settings.EnableMultiplier = Global.menuSettings.EnableMultiplier.IsChecked.Value;
            settings.BarcodeType = (int)Global.barcode.Type;
            settings.BarcodeActive = Global.barcode.BarcodeIsActive;
            settings.GuiUnit = MeasureUnit.GetSelectedUnit(Global.menuSettings.UnitCombo);
            settings.HostName = Global.menuDevicesController.HostName.Text;
            settings.HostIp = Global.menuDevicesController.HostIp_TextBox.Text;
            settings.VxHostIp = Global.menuDevicesRalreTro.HostIp_TextBox.Text;
            settings.SelectedMenu = Global.buttonMenu.SelectedMenu;
            settings.ExecutionTab = Global.menuExecution.ExecutionTabs.SelectedIndex;
            settings.ElementTypeTab = Global.menuSequences.ElementTypeTabs.SelectedIndex;
            settings.SelectedSettingsTab = Global.menuSettings.SettingsTab.SelectedIndex;

            // A new WindowInfo is built on each save. The double-to-int casts truncate, so a Left
            // of 20.7 is stored as 20. Only the main window is captured here; the other WindowInfo
            // entries keep whatever they already hold.
            var dims = new WindowInfo();
            dims.left = (int)Global.menuMain.Window.Left;
            dims.top = (int)Global.menuMain.Window.Top;
            dims.width = (int)Global.menuMain.Window.Width;
            dims.height = (int)Global.menuMain.Window.Height;
            dims.state = Global.menuMain.Window.WindowState;
            settings.WindowDims = dims;

            settings.DebugWindowInfo = Global.debugOutput.WinInfo;

            settings.SynonymPass = SolteLor.Synonym.PassValue;
            settings.SynonymFail = SolteLor.Synonym.FailValue;

            settings.KeyboardFormat = Global.menuSettings.ExportSettings.KeyboardFormat.Text;
            settings.KeyboardProgram = Global.menuSettings.ExportSettings.Program_TextBox.Text;

            settings.BluetoothComPort = Global.menuDevicesBluetooth.GetSelectedComPortName();
        }

        /// <summary>
        /// Overwrites the settings file in the data folder with the current state. PreSave runs
        /// outside the try block, so an exception while reading the UI leaves Save instead of
        /// returning false.
        /// </summary>
        public bool Save()
        {
            PreSave();

            var fileName = Path.Combine(Global.dataFolderName, Constants.settingsFileName);
            var serializer = new XmlSerializer(typeof(Settings));
            // Any failure while opening or writing the file is logged and reported as false.
            try
            {
                TextWriter textWriter = new StreamWriter(fileName);
                serializer.Serialize(textWriter, settings);
                textWriter.Close();

                MyDebug.MyDbg.WriteLine("saved settings");
                return true;
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine("Save Settings: unable to create stream writer '" + fileName + "'");
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the file was opened and parsed. A failure to build the
        /// serializer, a missing file or malformed XML all swap in GetDefaultSettings and return
        /// false.
        /// </summary>
        public bool Load()
        {
            var fileName = Path.Combine(Global.dataFolderName, Constants.settingsFileName);

            XmlSerializer deserializer;
            // The XmlSerializer constructor throws when a type in the Settings graph cannot be
            // serialized; this is caught separately so defaults still apply.
            try
            {
                deserializer = new XmlSerializer(typeof(Settings));
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"new XmlSerializer() failed: {ex}");
                MyDebug.MyDbg.WriteLine("using default settings");
                settings = GetDefaultSettings();
                return false;
            }
            try
            {
                // Create a new file stream to read from.
                using (TextReader textReader = new StreamReader(fileName))
                {
                    // Call the Deserialize method and cast to the object type.
                    settings = (Settings)deserializer.Deserialize(textReader);

                    textReader.Close();
                }

                MyDebug.MyDbg.WriteLine("loaded settings");
                // WindowDims is filled first, then the nullable menu flags, export folders and
                // curve values.
                AddWinDims(settings);
                SetMissingValues();
                return true;
            }
            catch (Exception exception)
            {
                MyDebug.MyDbg.WriteLine($"Load Settings: unable to create stream reader '{fileName}': {exception}");
                MyDebug.MyDbg.WriteLine("using default settings");
                settings = GetDefaultSettings();
            }

            return false;
        }

        /// <summary>
        /// Only touches values that are still null after deserialization, so values present in the
        /// file are kept as read.
        /// </summary>
        private void SetMissingValues()
        {
            if (settings.MenuControllerSetup == null)
                settings.MenuControllerSetup = true;
            if (settings.MenuWorkerGuidance == null)
                settings.MenuWorkerGuidance = true;
            if (settings.MenuExecution == null)
                settings.MenuExecution = true;
            if (settings.MenuExecutionOffline == null)
                settings.MenuExecutionOffline = true;
            if (settings.MenuExecutionCurve == null)
                settings.MenuExecutionCurve = true;
            // For example, with AutoExportFolder "exports" and no sequence folder in the file,
            // AutoExportFolderSeq becomes "exports". If AutoExportFolder is also null, both stay
            // null.
            if (settings.AutoExportFolderSeq == null)
                settings.AutoExportFolderSeq = settings.AutoExportFolder;
            if (settings.AutoExportFolderPdf == null)
                settings.AutoExportFolderPdf = settings.AutoExportFolder;

            // CurveTime acts as the marker for the whole curve group. When it is present, the
            // grid, dots and limits flags keep their loaded values, which are false if their
            // elements were absent.
            if (settings.CurveTime == null)
            {
                settings.CurveTime = 10;
                settings.CurveAutoScale = GuideMaster.Diagram.DiagramBase.AutoScaleMode.Off;
                settings.CurveGrid = true;
                settings.CurveDots = true;
                settings.CurveLimits = true;
            }
        }

        /// <summary>
        /// Builds the fallback settings used when Load fails. For an en-US culture this gives "en"
        /// and lbf_ft, because that region is not metric. Anything not set here keeps its
        /// initializer, for example ConnectionPortType Multi and the "%N_%D_%T" export patterns.
        /// </summary>
        private Settings GetDefaultSettings()
        {
            Settings s = new Settings();
            s.GuiLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            s.GuiUnit = RegionInfo.CurrentRegion.IsMetric ? MeasureUnit.GmUnit.Nm : MeasureUnit.GmUnit.lbf_ft;
            s.SelectedMenu = MenuNumbers.None;
            s.AdminModeActive = false;
            s.ProOption = false;
            s.RetryAfterFail = false;
            s.EnableFixingDetection = false;
            s.EnableMultiplier = false;
            s.AutoConnect = false;
            s.AskForDelete = true;
            s.ConnectedDeviceType = (int)ConnectionType.BaseStation;
            s.OpenWizardOnStartup = true;
            // Ensures a default Settings never carries null window entries.
            AddWinDims(s);

            s.SynonymPass = SolteLor.Synonym.PassDefault;
            s.SynonymFail = SolteLor.Synonym.FailDefault;

            s.StationId = "King's Cross Station";

            s.AutoExportCentral = false;
            s.AutoExportFormat = Settings.ExportFormat.XML;
            s.AutoExportFolder = "";

            s.MenuControllerSetup = true;
            s.MenuWorkerGuidance = true;
            s.MenuExecution = true;
            s.MenuExecutionOffline = true;
            s.MenuExecutionCurve = true;

            s.CurveTime = 10;
            s.CurveAutoScale = GuideMaster.Diagram.DiagramBase.AutoScaleMode.Off;
            s.CurveGrid = true;
            s.CurveDots = true;
            s.CurveLimits = true;

            return s;
        }

        /// <summary>
        /// Fills each window entry that is null. WindowDims comes first because the wizard and
        /// big-status positions are computed from it.
        /// </summary>
        private void AddWinDims(Settings s)
        {
            if (s.WindowDims == null)
            {
                s.WindowDims = new WindowInfo();
                s.WindowDims.state = WindowState.Normal;
                s.WindowDims.left = 20;
                s.WindowDims.top = 20;
                s.WindowDims.width = 1120;
                s.WindowDims.height = 700;
            }

            if (s.Window2Dims == null)
            {
                s.Window2Dims = new WindowInfo();
                s.Window2Dims.state = WindowState.Normal;
                s.Window2Dims.left = 50;
                s.Window2Dims.top = 50;
                s.Window2Dims.width = 500;
                s.Window2Dims.height = 300;
            }

            if (s.WizardWindowDims == null)
            {
                s.WizardWindowDims = new WindowInfo();
                s.WizardWindowDims.state = WindowState.Normal;
                s.WizardWindowDims.width = 400;
                s.WizardWindowDims.height = 408;
                // With the default main window (left 20, width 1120), (1120 - 400) / 2 = 360, so
                // the wizard sits at left 380 and top 90.
                s.WizardWindowDims.left = s.WindowDims.left + (s.WindowDims.width - s.WizardWindowDims.width) / 2;
                s.WizardWindowDims.top = s.WindowDims.top + 70;
            }

            if (s.BigStatusDims == null)
            {
                s.BigStatusDims = new WindowInfo();
                s.BigStatusDims.state = WindowState.Normal;
                s.BigStatusDims.width = 800;
                s.BigStatusDims.height = 500;
                // With the defaults, the left is 20 + (1120 - 800) / 2 = 180 and the top is 20 +
                // (700 - 500) / 2 = 120. Integer division drops halves, and a main window narrower
                // than 800 gives a left edge to the left of it.
                s.BigStatusDims.left = s.WindowDims.left + (s.WindowDims.width - s.BigStatusDims.width) / 2;
                s.BigStatusDims.top = s.WindowDims.top + (s.WindowDims.height-s.BigStatusDims.height) / 2;
            }    
        }
    }
}
