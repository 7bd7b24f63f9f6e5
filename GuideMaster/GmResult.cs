/*
 * Holds one tightening result together with copies of the tool, tightening and execution-parameter
 * settings it was produced with, and can export it on its own. The Fill overloads copy settings in
 * from a tool, a tightening and a parameter list. Most setters raise PropertyChanged only when the
 * value really changes, and each raised change also enables saving in the main menu. Save builds a
 * file name from the auto-export settings and writes the result as XML, JSON or CSV, while
 * SendAsKeyboard formats the values through the keyboard sender. Properties marked NotMapped and
 * XmlIgnore are computed or runtime-only and stay out of the database table and the XML output.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Xml.Serialization;
using ControllerCore766;
using CsvHelper;
using MyDebug;
using AlredorBasics;
using SolteLor;

namespace GuideMaster
{
    /// <summary>
    /// Entity Framework maps each public property without NotMapped to a column of the result
    /// table, and XmlSerializer writes each public read-write property without XmlIgnore. Adding a
    /// property here therefore changes both the stored columns and the exported XML unless it is
    /// marked.
    /// </summary>
    [Serializable]
    public class GmResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Primary key of the database row. It is separate from ResultId, which the single-result
        /// Add of GmResultRepository assigns from the highest ResultId in the list.
        /// </summary>
        [Key]
        public int DbId { get; set; }
        public int ResultId { get; set; }
        public DateTime CreationTime { get; set; }
        /// <summary>
        /// Formatted with the GUI culture, so the date and time pattern follows that culture.
        /// </summary>
        [NotMapped, XmlIgnore]
        public string CreationTimeString { get { return CreationTime.ToString(Global.guiCultureInfo); } }
        [NotMapped, XmlIgnore]
       public object ResultValueList { get; set; }
        [NotMapped, XmlIgnore]
        public string StatusString { get { return GetResultStatusName(Status); } }
        public ResultStatus Status { get; set; }
        public double FinalTorque { get; set; }
        public double FinalAngle { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the display name and a unique sequence id in one string joined by '¶', for
        /// example "Door¶12". SequenceNameGui and UniqueSequenceId read and rewrite the two halves.
        /// Both of their setters go through SequenceName, so listeners are notified under the name
        /// SequenceName, not under those two properties.
        /// </summary>
        private string _sequenceName;
        public string SequenceName
        {
            get => _sequenceName;
            set
            {
                if (value != _sequenceName)
                {
                    _sequenceName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the text before the first '¶', or the whole value when there is none. The setter
        /// keeps the current id, so setting "Hood" on "Door¶12" gives "Hood¶12", and setting it on
        /// "Door" gives "Hood¶0".
        /// </summary>
        [NotMapped, XmlIgnore]
        public string SequenceNameGui
        {
            get { if (string.IsNullOrEmpty(_sequenceName)) return ""; return _sequenceName.Split('¶')[0]; }
            set { SequenceName = $"{value}¶{UniqueSequenceId}"; }
        }

        /// <summary>
        /// Parses the text after the first '¶' with Parser.ParseInt and ignores any further fields.
        /// A null or empty name, or one with no separator, yields 0. The setter keeps the display
        /// part, so setting 5 on "Door¶12" gives "Door¶5".
        /// </summary>
        [NotMapped, XmlIgnore]
        public int UniqueSequenceId
        {
            get
            {
                if (string.IsNullOrEmpty(_sequenceName)) return 0;
                string[] entries = _sequenceName.Split('¶');
                if (entries.Length <= 1) return 0;
                return Parser.ParseInt(entries[1]);
            }
            set { SequenceName = $"{SequenceNameGui}¶{value}"; }
        }

        private int toolSerNum;
        public int ToolId { get; set; }
        public int ToolSerNum { get => toolSerNum; set { if (value != toolSerNum) { toolSerNum = value; NotifyPropertyChanged(); } } }

        private string toolName;
        public string ToolName { get => toolName;
            set
            {
                if (value != toolName)
                {
                    toolName = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private MeasureUnit.GmUnit toolUnit;
        public MeasureUnit.GmUnit ToolUnit { get => toolUnit; 
            set
            {
                if (value != toolUnit)
                {
                    toolUnit = value;
                    NotifyPropertyChanged();
                }
            }
        }
        [NotMapped, XmlIgnore]
        public string UnitString => MeasureUnit.GetUnitName(ToolUnit);

        private int toolPort;
        public int ToolPort { get => toolPort;
            set
            {
                if (value != toolPort)
                {
                    toolPort = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private Wrench.WrenchType toolType;
        public Wrench.WrenchType ToolType { get => toolType;
            set
            {
                if (value != toolType)
                {
                    toolType = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("TypeString");
                    NotifyPropertyChanged("Range");
                }
            }
        }

        [NotMapped, XmlIgnore]
        public string ToolTypeString => Wrench.GetShortName(ToolType);

        /// <summary>
        /// Tool ids from 1000 up are labelled as tightening connections and lower ones as Pset, so
        /// 1000 shows "Tightening" and 999 shows "Pset".
        /// </summary>
        [NotMapped, XmlIgnore]
        public string ToolConnect => ToolId >= 1000 ? "Tightening" : "Pset";


        public int TighteningId { get; set; }

        private string tighteningName;
        public string TighteningName
        {
            get => tighteningName;
            set
            {
                if (value != tighteningName)
                {
                    tighteningName = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private MeasureType.GmMeasureType tighteningType;
        public MeasureType.GmMeasureType TighteningType
        {
            get => tighteningType;
            set
            {
                if (value != tighteningType)
                {
                    tighteningType = value;
                    NotifyPropertyChanged();
                }
            }
        }
        [NotMapped, XmlIgnore]
        public string TypeStringLong => MeasureType.LongText(TighteningType);

        private MeasureMode.GmMeasureMode tighteningMode;
        public MeasureMode.GmMeasureMode TighteningMode
        {
            get => tighteningMode;
            set
            {
                if (value != tighteningMode)
                {
                    tighteningMode = value;
                    NotifyPropertyChanged();
                }
            }
        }
        [NotMapped, XmlIgnore]
        public string ModeStringLong => MeasureMode.LongText(TighteningMode);

        private MeasureUnit.GmUnit tighteningUnit;
        public MeasureUnit.GmUnit TighteningUnit
        {
            get => tighteningUnit;
            set
            {
                if (value != tighteningUnit)
                {
                    tighteningUnit = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("UnitString");
                }
            }
        }
        [NotMapped, XmlIgnore]
        public string TighteningUnitString => MeasureUnit.GetUnitName(TighteningUnit);

        private double torqueMin;
        public double TorqueMin
        {
            get { return torqueMin; }
            set { if (value != torqueMin) { torqueMin = value; NotifyPropertyChanged(); } }
        }
        private double torqueTarget;
        public double TorqueTarget
        {
            get { return torqueTarget; }
            set { if (value != torqueTarget) { torqueTarget = value; NotifyPropertyChanged(); } }
        }
        private double torqueMax;
        public double TorqueMax
        {
            get { return torqueMax; }
            set { if (value != torqueMax) { torqueMax = value; NotifyPropertyChanged(); } }
        }
        private double torqueSnug;
        public double TorqueSnug
        {
            get { return torqueSnug; }
            set { if (value != torqueSnug) { torqueSnug = value; NotifyPropertyChanged(); } }
        }
        private double torqueFix;
        public double TorqueFix
        {
            get { return torqueFix; }
            set { if (value != torqueFix) { torqueFix = value; NotifyPropertyChanged(); } }
        }

        private double angleMin;
        public double AngleMin
        {
            get { return angleMin; }
            set { if (value != angleMin) { angleMin = value; NotifyPropertyChanged(); } }
        }
        private double angleTarget;
        public double AngleTarget
        {
            get { return angleTarget; }
            set { if (value != angleTarget) { angleTarget = value; NotifyPropertyChanged(); } }
        }
        private double angleMax;
        public double AngleMax
        {
            get { return angleMax; }
            set { if (value != angleMax) { angleMax = value; NotifyPropertyChanged(); } }
        }
        private double angleFix;
        public double AngleFix
        {
            get { return angleFix; }
            set { if (value != angleFix) { angleFix = value; NotifyPropertyChanged(); } }
        }

        private double extLen;
        public double ExtLen
        {
            get { return extLen; }
            set { if (value != extLen) { extLen = value; NotifyPropertyChanged(); } }
        }
        private string stationId;
        public string StationId
        {
            get { return stationId; }
            set { if (value != stationId) { stationId = value; NotifyPropertyChanged(); } }
        }

        /// <summary>
        /// Backing array for Param0 to Param5, sized by Constants.maxExecutionParameters in the
        /// constructor. The array itself is excluded from mapping and XML, so the six Param
        /// properties are what the database and the XML store. Those properties index 0 to 5, so
        /// the array needs at least six entries.
        /// </summary>
        [NotMapped, XmlIgnore]
        public string[] ParamStrings { get; private set; }
        public string Param0
        {
            get { return ParamStrings[0]; }
            set { if (value != ParamStrings[0]) { ParamStrings[0] = value; NotifyPropertyChanged(); } }
        }
        public string Param1
        {
            get { return ParamStrings[1]; }
            set { if (value != ParamStrings[1]) { ParamStrings[1] = value; NotifyPropertyChanged(); } }
        }
        public string Param2
        {
            get { return ParamStrings[2]; }
            set { if (value != ParamStrings[2]) { ParamStrings[2] = value; NotifyPropertyChanged(); } }
        }
        public string Param3
        {
            get { return ParamStrings[3]; }
            set { if (value != ParamStrings[3]) { ParamStrings[3] = value; NotifyPropertyChanged(); } }
        }
        public string Param4
        {
            get { return ParamStrings[4]; }
            set { if (value != ParamStrings[4]) { ParamStrings[4] = value; NotifyPropertyChanged(); } }
        }
        public string Param5
        {
            get { return ParamStrings[5]; }
            set { if (value != ParamStrings[5]) { ParamStrings[5] = value; NotifyPropertyChanged(); } }
        }
        [NotMapped, XmlIgnore]
        public bool IsValid { get; set; }

        /// <summary>
        /// A stored multiplier of 0 reads back as 1, so results whose multipliers were never set
        /// scale values unchanged. The setter compares against the raw field, so assigning 1 while
        /// the field holds 0 stores 1 and raises a notification, even though the getter already
        /// returned 1.
        /// </summary>
        private double torqueMultiplier;
        private double angleMultiplier;
        public double TorqueMultiplier { get { if (torqueMultiplier == 0) return 1 ; else return torqueMultiplier; } set { if (value != torqueMultiplier) { torqueMultiplier = value; NotifyPropertyChanged();  } } }
        public double AngleMultiplier { get { if (angleMultiplier == 0) return 1; else return angleMultiplier; } set { if (value != angleMultiplier) { angleMultiplier = value; NotifyPropertyChanged(); } } }
        [NotMapped, XmlIgnore]
        public bool IsDouble { get; set; }
        [NotMapped, XmlIgnore]
        public bool HasBeenMoved  { get; set; }
        /// <summary>
        /// Raises the change only when a handler is attached, and in that case also calls
        /// Global.menuMain.ActivateSave. With no subscribers, edits neither notify nor enable
        /// saving. CallerMemberName supplies the calling property's name when none is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                Global.menuMain.ActivateSave();
            }
        }

        /// <summary>
        /// ParamStrings must exist before any Param property is touched. XmlSerializer needs this
        /// parameterless constructor and sets the Param values afterwards, which works only because
        /// the array is already allocated.
        /// </summary>
        public GmResult()
        {
            ResultId = 0;
            ParamStrings = new string[Constants.maxExecutionParameters];
        }

        /// <summary>
        /// Routes ids 0 to 5 through the matching Param property so that a change is notified. Any
        /// other id is ignored without error.
        /// </summary>
        public void SetParam(int id, string text)
        {
            switch (id)
            {
                case 0:
                    Param0 = text; break;
                case 1:
                    Param1 = text; break;
                case 2:
                    Param2 = text; break;
                case 3:
                    Param3 = text; break;
                case 4:
                    Param4 = text; break;
                case 5:
                    Param5 = text; break;
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match: "OK" gives Pass, "NOK" gives Fail and "FIX" gives
        /// Fixed. Anything else, including "ok" or null, gives Unset.
        /// </summary>
        public static ResultStatus ParseOkNok(string s)
        {
            ResultStatus status;
            switch (s)
            {
                case "OK":
                    status = ResultStatus.Pass;
                    break;
                case "NOK":
                    status = ResultStatus.Fail;
                    break;
                case "FIX":
                    status = ResultStatus.Fixed;
                    break;
                default:
                    status = ResultStatus.Unset;
                    break;
            }
            return status;
        }


        /// <summary>
        /// Pass and Fail use the configured synonym texts, and Fixed uses a localized text. Unset
        /// and any other status show "-". The same text feeds StatusString, the export file name
        /// and the keyboard output.
        /// </summary>
        private string GetResultStatusName(ResultStatus status)
        {
            string result = "-";
            switch (status)
            {
                case ResultStatus.Pass:
                    result = Synonym.PassValue;
                    break;
                case ResultStatus.Fail:
                    result = Synonym.FailValue;
                    break;
                case ResultStatus.Fixed:
                    result = Global.GetLoc("Sequences_Condition_Fixed");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Copies the tightening's identity, limits, unit, mode and multipliers; a null tightening
        /// leaves everything unchanged. TighteningId is set without notification, and every other
        /// value goes through its setter, so only values that differ raise a change.
        /// </summary>
        public void Fill(GmTightening tightening)
        {
            if (tightening == null) return;
            TighteningId = tightening.Id;
            TighteningName = tightening.Name;
            TighteningType = tightening.Type;
            TighteningMode = tightening.Mode;
            TighteningUnit = tightening.Unit;
            TorqueMin = tightening.TorqueMin;
            TorqueTarget = tightening.TorqueTarget;
            TorqueMax = tightening.TorqueMax;
            TorqueSnug = tightening.TorqueSnug;
            TorqueFix = tightening.TorqueFix;
            TorqueMultiplier = tightening.TorqueMultiplier;
            AngleMin = tightening.AngleMin;
            AngleTarget = tightening.AngleTarget;
            AngleMax = tightening.AngleMax;
            AngleFix = tightening.AngleFix;
            AngleMultiplier = tightening.AngleMultiplier;
            ExtLen = tightening.ExtLen;
        }

        /// <summary>
        /// Copies the tool's identity and settings; null is ignored. ToolId is a plain
        /// auto-property, so its change is not notified, unlike the other five values.
        /// </summary>
        public void Fill(GmTool tool)
        {
            if (tool == null)
                return;
            ToolId = tool.Id;
            ToolSerNum = tool.SerNum;
            ToolName = tool.Name;
            ToolUnit = tool.Unit;
            ToolPort = tool.Port;
            ToolType = tool.Type;
        }

        /// <summary>
        /// Writes each parameter's content straight into the array slot given by its Id, so no
        /// PropertyChanged is raised and saving is not enabled. An Id outside the array's bounds
        /// throws, and a slot above 5 is stored but has no Param property.
        /// </summary>
        public void Fill(ObservableCollection<ExecutionParam> parameters)
        {
            foreach (ExecutionParam p in parameters)
            {
                MyDbg.WriteLine($"setting Param{p.Id}");
                ParamStrings[p.Id] = p.Content;
            }
        }

        /// <summary>
        /// Returns true when nothing has to be sent, false when the format produced no text, and
        /// otherwise whatever the keyboard sender reports.
        /// </summary>
        public bool SendAsKeyboard()
        {
            if (!Global.settings.KeyboardSend)
                return true;

            // In IoOnly mode only passing results are typed; any other status counts as handled
            // and returns true.
            if (Global.settings.KeyboardSendType == Settings.KeyboardSendTypes.IoOnly && Status != ResultStatus.Pass)
                return true;
            
            // Fills the user-defined keyboard format with the final values, the status text and
            // the torque and angle limits. The tightening unit is passed here, not the tool unit.
            string text = Global.keyboardSend.GetKeyboardString(Global.menuSettings.ExportSettings.KeyboardFormat.Text,
                FinalTorque, FinalAngle, TighteningUnit, GetResultStatusName(Status), TorqueTarget, TorqueMin, TorqueMax, AngleTarget, AngleMin, AngleMax);

            if (string.IsNullOrEmpty(text))
                return false;

            return Global.keyboardSend.Send(text);
        }

        /// <summary>
        /// Writes this single result to the auto-export folder in the configured format. It returns
        /// false when no folder is set, HandleFileFormat returns null, the format is not XML, JSON
        /// or CSV, or writing fails.
        /// </summary>
        public bool Save()
        {
            bool result = false;

            if (string.IsNullOrEmpty(Global.settings.AutoExportFolder))
                return false;

            string suffix = Settings.GetSuffix(Global.settings.AutoExportFormat);
            FileNameCreator fnc = Global.menuSettings.ExportSettings.HandleFileFormat(false, FileNameCreator.AutoExportTypes.Result, 
                suffix, Global.settings.AutoExportPattern, TighteningName);
            if (fnc == null)
                return false;
            // Result (F) and tool id (I) of this result; no barcode is kept, so B1 and B2 stay empty.
            fnc.Values["F"] = StatusString;
            fnc.Values["I"] = ToolId.ToString();
            // D and T give this result's time, so results moved in one go keep their own files.
            fnc.Time = CreationTime;

            // FileName is read only after Values and Time are set, so the name reflects this
            // result. The extension is added later by the matching Save method.
            string fileName = fnc.FileName;
            fileName = Path.Combine(Global.settings.AutoExportFolder, fileName);

            switch (Global.settings.AutoExportFormat)
            {
                case Settings.ExportFormat.XML:
                    result = SaveXml(fileName);
                    break;
                case Settings.ExportFormat.JSON:
                    result = SaveJson(fileName);
                    break;
                case Settings.ExportFormat.CSV:
                    result = SaveCsv(fileName);
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Serializes the whole object with XmlSerializer and appends ".xml", overwriting any
        /// existing file of that name. Errors inside the try are logged and give false.
        /// </summary>
        private bool SaveXml(string fileName)
        {
            fileName += ".xml";
            XmlSerializer writer = new XmlSerializer(typeof(GmResult));
            try
            {
                TextWriter file = new StreamWriter(fileName);
                writer.Serialize(file, this);
                file.Flush();
                file.Close();

                MyDbg.WriteLine("saved single GmResult");

                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save GmResult: unable to create stream writer '{fileName}'");
            }
            return false;
        }

        /// <summary>
        /// System.Text.Json ignores XmlIgnore and NotMapped, so unlike the XML output this JSON
        /// also holds computed texts such as StatusString and UnitString, as well as the
        /// ParamStrings array.
        /// </summary>
        private bool SaveJson(string fileName)
        {
            fileName += ".json";
            try
            {

                string output = JsonSerializer.Serialize(this);
                File.WriteAllText(fileName, output);

                MyDbg.WriteLine("saved single GmResult");

                return true;
                
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save GmResult: unable to create stream writer '{fileName}'");
            }

            return false; 
        }

        /// <summary>
        /// Writes a header row built from GmResult's public properties and then one data row for
        /// this result. The invariant culture makes numbers use '.' as the decimal separator
        /// whatever the GUI culture is.
        /// </summary>
        private bool SaveCsv(string fileName)
        {
            fileName += ".csv";
            try
            {
                StreamWriter file = new StreamWriter(fileName);
                var csv = new CsvWriter(file, CultureInfo.InvariantCulture);
                csv.WriteHeader<GmResult>();
                csv.NextRecord();
                csv.WriteRecord(this);
                csv.NextRecord();
                file.Flush();
                file.Close();
                MyDbg.WriteLine("saved single GmResult");
                return true;
            }
            catch (Exception)
            {
                MyDbg.WriteLine($"Save GmResult: unable to create stream writer '{fileName}'");
            }
            return false;
        }
    }
}
