/*
 * Holds one tightening or parameter-set definition (id, torque and angle limits, batch size, tool
 * reference, image assist) as an XML-serializable object that also reports edits to data-bound UI.
 * Each persisted setter stores a value only when it differs and then calls NotifyPropertyChanged.
 * That method also raises DataString, calls Global.menuMain.ActivateSave and, unless the item is
 * New, moves ChangeState to Changed, whose setter enables the controller update button. Display
 * strings turn zero values into defaults read from Global. Derived and UI-only members carry
 * [XmlIgnore], and the *Specified properties decide which values XmlSerializer writes.
 */
using GuideMaster.Attributes;
using GuideMaster.ImageAssistant;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;

namespace GuideMaster
{
    /// <summary>
    /// XmlSerializer creates instances through the public parameterless constructor and then
    /// assigns each stored element, so values absent from the XML keep what that constructor set.
    /// </summary>
    [Serializable]
    public class GmTightening : INotifyPropertyChanged
    {
        /// <summary>
        /// When true, XmlSerializer writes this flag and skips every member whose *Specified
        /// property below returns false.
        /// </summary>
        public bool IsPartOfDialog { get; set; }
        /// <summary>
        /// XmlSerializer treats a public bool named &lt;Member&gt;Specified as the switch for
        /// writing &lt;Member&gt;, so this flag is written only when true and a missing element
        /// reads back as false.
        /// </summary>
        public bool IsPartOfDialogSpecified => IsPartOfDialog;

        /// <summary>
        /// When IsPartOfDialog is true, all Specified properties below return false, so id, type,
        /// mode, unit, limits, extension length and multipliers are left out of the XML. Name,
        /// BatchSize, ToolRef and ImageAssist have no such switch and are always written.
        /// </summary>
        bool IsPureTightening => !IsPartOfDialog;
        public bool IdSpecified => IsPureTightening;
        public bool TypeSpecified => IsPureTightening;
        public bool ModeSpecified => IsPureTightening;
        public bool UnitSpecified => IsPureTightening;
        public bool TorqueMinSpecified => IsPureTightening;
        public bool TorqueTargetSpecified => IsPureTightening;
        public bool TorqueMaxSpecified => IsPureTightening;
        public bool TorqueSnugSpecified => IsPureTightening;
        public bool TorqueFixSpecified => IsPureTightening;
        public bool AngleMinSpecified => IsPureTightening;
        public bool AngleTargetSpecified => IsPureTightening;
        public bool AngleMaxSpecified => IsPureTightening;
        public bool AngleFixSpecified => IsPureTightening;
        public bool ExtLenSpecified => IsPureTightening;
        public bool TorqueMultiplierSpecified => IsPureTightening;
        public bool AngleMultiplierSpecified => IsPureTightening;

        /// <summary>
        /// Not persisted; lists show it through LockedString.
        /// </summary>
        [XmlIgnore]
        public bool Locked { get; set; }

        private int id;
        public int Id
        {
            get { return id; }
            set { if (value != id) { id = value; NotifyPropertyChanged("Id"); } }
        }
        /// <summary>
        /// The classification comes from the id range alone: below 1000 is a parameter set, 1000
        /// and above is a tightening. It does not read the tighteningType field, which DataString
        /// uses instead.
        /// </summary>
        [XmlIgnore]
        public bool IsPset => Id < 1000;
        [XmlIgnore]
        public bool IsTightening => Id >= 1000;

        private string name;
        public string Name
        {
            get { return name; }
            set { if (value != name) { name = value; NotifyPropertyChanged("Name"); } }
        }

        private MeasureType.GmMeasureType type;
        public MeasureType.GmMeasureType Type
        {
            get { return type; }
            set
            {
                if (value != type)
                {
                    type = value;
                    NotifyPropertyChanged("Type");
                    NotifyPropertyChanged("TypeStringLong");
                }
            }
        }
        [XmlIgnore]
        public string TypeString => Type.ToString();

        [XmlIgnore]
        public string TypeStringLong => MeasureType.LongText(Type);

        private MeasureMode.GmMeasureMode mode;
        public MeasureMode.GmMeasureMode Mode
        {
            get { return mode; }
            set
            {
                if (value != mode)
                {
                    mode = value;
                    NotifyPropertyChanged("Mode");
                    NotifyPropertyChanged("ModeStringLong");
                }
            }
        }
        [XmlIgnore]
        public string ModeString => Mode.ToString();
        [XmlIgnore]
        public string ModeStringLong => MeasureMode.LongText(Mode);

        private MeasureUnit.GmUnit unit;
        public MeasureUnit.GmUnit Unit
        {
            get { return unit; }
            // DataString embeds UnitString and is raised by every notification, so a unit change
            // refreshes both.
            set { if (value != unit) { unit = value; NotifyPropertyChanged("Unit"); NotifyPropertyChanged("UnitString"); } }
        }

        /// <summary>
        /// A value of 0 means no explicit limit. TorqueMinString and TorqueMaxString then show the
        /// global default tolerance, and DataString prints % in that slot.
        /// </summary>
        private double _torqueMin;
        public double TorqueMin
        {
            get { return _torqueMin; }
            set { if (value != _torqueMin) { _torqueMin = value; NotifyPropertyChanged("TorqueMin"); NotifyPropertyChanged("TorqueMinString"); } }
        }

        /// <summary>
        /// A value of 0 means no target, and TorqueTargetString then shows the mean symbol.
        /// </summary>
        private double torqueTarget = 0;
        public double TorqueTarget
        {
            get { return torqueTarget; }
            set { if (value != torqueTarget) { torqueTarget = value; NotifyPropertyChanged("TorqueTarget"); NotifyPropertyChanged("TorqueTargetString"); } }
        }

        private double torqueMax;
        public double TorqueMax
        {
            get { return torqueMax; }
            set { if (value != torqueMax) { torqueMax = value; NotifyPropertyChanged("TorqueMax"); NotifyPropertyChanged("TorqueMaxString"); } }
        }

        /// <summary>
        /// Persisted and copied, but not shown in any display string here.
        /// </summary>
        private double torqueSnug;
        public double TorqueSnug
        {
            get { return torqueSnug; }
            set { if (value != torqueSnug) { torqueSnug = value; NotifyPropertyChanged("TorqueSnug"); } }
        }

        /// <summary>
        /// Shown in DataString only when Global.settings.EnableFixingDetection is on and either fix
        /// value is non-zero.
        /// </summary>
        private double torqueFix;
        public double TorqueFix
        {
            get { return torqueFix; }
            set { if (value != torqueFix) { torqueFix = value; NotifyPropertyChanged("TorqueFix"); } }
        }

        private double angleMin;
        public double AngleMin
        {
            get { return angleMin; }
            set { if (value != angleMin) { angleMin = value; NotifyPropertyChanged("AngleMin"); NotifyPropertyChanged("AngleMinString"); } }
        }

        private double angleTarget = 0;
        public double AngleTarget
        {
            get { return angleTarget; }
            set { if (value != angleTarget) { angleTarget = value; NotifyPropertyChanged("AngleTarget"); NotifyPropertyChanged("AngleTargetString"); } }
        }

        private double angleMax;
        public double AngleMax
        {
            get { return angleMax; }
            set { if (value != angleMax) { angleMax = value; NotifyPropertyChanged("AngleMax"); NotifyPropertyChanged("AngleMaxString"); } }
        }

        private double angleFix;
        public double AngleFix
        {
            get { return angleFix; }
            set { if (value != angleFix) { angleFix = value; NotifyPropertyChanged("AngleFix"); } }
        }

        /// <summary>
        /// Kept in the non-serialized tighteningType field. DataString uses it to decide how a
        /// batch size of 0 is shown.
        /// </summary>
        public enum GmTighteningType { Tightening, Pset };

        /// <summary>
        /// A public field with [XmlIgnore], so an item loaded from XML always has the constructor's
        /// Tightening. Only the copy constructor or direct assignment changes it.
        /// </summary>
        [XmlIgnore]
        public GmTighteningType tighteningType = GmTighteningType.Tightening;

        /// <summary>
        /// A value of 0 means the default. ExtLenString then shows the localized default text and
        /// DataString omits the extension part.
        /// </summary>
        private double extLen;
        public double ExtLen
        {
            get { return extLen; }
            set { if (value != extLen) { extLen = value; NotifyPropertyChanged("ExtLen"); NotifyPropertyChanged("ExtLenString"); } }
        }

        /// <summary>
        /// BatchSizeString and BatchSizeSort treat negative values as infinite, and 0 too when
        /// Global.batchSize0IsInfinite is set. DataString applies its own per-type rule.
        /// </summary>
        private int batchSize;
        public int BatchSize
        {
            get { return batchSize; }
            set { if (value != batchSize) { batchSize = value; NotifyPropertyChanged("BatchSize"); NotifyPropertyChanged("BatchSizeString"); } }
        }
        /// <summary>
        /// Gives a usable count: BatchSize 0 gives 1, 5 gives 5, and negative values pass through
        /// unchanged.
        /// </summary>
        [XmlIgnore]
        public int BatchSize1 { get { return (BatchSize == 0) ? 1 : BatchSize; } }

        /// <summary>
        /// The getter maps a stored 0 to 1, so callers never read 0. The setter, TorqueMulString
        /// and DataString use the raw field, so after assigning 0 TorqueMultiplier reads 1 while
        /// TorqueMulString shows 0×.
        /// </summary>
        private double torqueMultiplier;
        public double TorqueMultiplier
        {
            get { return (torqueMultiplier != 0) ? torqueMultiplier : 1; }
            set { if (value != torqueMultiplier) { torqueMultiplier = value; NotifyPropertyChanged("TorqueMultiplier"); NotifyPropertyChanged("TorqueMulString"); } }
        }

        private double angleMultiplier;
        public double AngleMultiplier
        {
            get { return (angleMultiplier != 0) ? angleMultiplier : 1; }
            set { if (value != angleMultiplier) { angleMultiplier = value; NotifyPropertyChanged("AngleMultiplier"); NotifyPropertyChanged("AngleMulString"); } }
        }

        /// <summary>
        /// A private auto-property, so XmlSerializer ignores it; the entry is persisted through the
        /// public ImageAssist.
        /// </summary>
        private AssistEntry _imageAssist { get; set; }

        /// <summary>
        /// The parameterless NotifyPropertyChanged call gets the name ImageAssist through
        /// CallerMemberName.
        /// </summary>
        [ExtNotify(false)]
        public AssistEntry ImageAssist
        {
            set 
            { 
                if (value != _imageAssist) 
                { 
                    _imageAssist = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ImageAssistUsedText");
                } 
            }
            get => _imageAssist;
        }
        /// <summary>
        /// Empty when no entry is attached, otherwise the entry's IsUsedString.
        /// </summary>
        [ExtNotify(false)]
        public string ImageAssistUsedText => ImageAssist != null ? ImageAssist.IsUsedString : "";

        /// <summary>
        /// Raises both notifications without changing the reference, for when the attached entry's
        /// own state changed. Like any notification, it also calls ActivateSave when handlers
        /// exist.
        /// </summary>
        public void RefreshAssistStatus()
        {
            NotifyPropertyChanged("ImageAssist");
            NotifyPropertyChanged("ImageAssistUsedText");
        }

        [XmlIgnore]
        public Func<AssistEntry> GetAssistEntry { get; set; }

        private int toolRef;
        public int ToolRef
        {
            get { return toolRef; }
            set
            { 
                if (value != toolRef) 
                { 
                    toolRef = value; 
                    NotifyPropertyChanged("ToolRef"); 
                    NotifyPropertyChanged("ToolRefString"); 
                    NotifyPropertyChanged("ToolRefStringLong"); 
                } 
            }
        }
        /// <summary>
        /// A ToolRef of 0 means no tool and shows as "-".
        /// </summary>
        public string ToolRefString 
        {
            get 
            { 
                if (ToolRef == 0)
                    return "-";
                else
                    return ToolRef.ToString(); 
            } 
        }
        /// <summary>
        /// Looks up the tool in Global.menuTools' current repository on every read. It returns null
        /// when there is no repository or no tool with that id.
        /// </summary>
        public string ToolRefStringLong
        {
            get
            {
                var toolRepository = Global.menuTools.GetCurrentToolRepository();
                if (toolRepository == null)
                    return null;
                var tool = toolRepository.GetTool(ToolRef);
                if (tool == null)
                    return null;
                return tool.FullName;
            }
        }

        /// <summary>
        /// Not persisted. The setter raises ChangeStateString and then runs ChangeStateSet. When
        /// NotifyPropertyChanged assigns Changed while the state is already Changed, the equality
        /// check makes it a no-op, which ends the chain that raising ChangeStateString can start.
        /// </summary>
        private GmChangeState changeState;
        [XmlIgnore]
        public GmChangeState ChangeState
        {
            get { return changeState; }
            set 
            { 
                if (value != changeState) 
                { 
                    changeState = value; 
                    NotifyPropertyChanged("ChangeStateString"); 
                    ChangeStateSet(); 
                } 
            }
        }

        /// <summary>
        /// A zero min shows the default as a negative percentage. For example, with
        /// Global.defaultTorqueTolerance 10 it reads -10%, and a zero max reads +10%.
        /// </summary>
        [XmlIgnore]
        public string TorqueMinString { get { return (TorqueMin != 0) ? string.Format("{0}", TorqueMin) : string.Format("-{0}%", Global.defaultTorqueTolerance); } }

        /// <summary>
        /// The trailing spaces pad the mean symbol for display; DataString trims them.
        /// </summary>
        [XmlIgnore]
        public string TorqueTargetString { get { return (torqueTarget != 0) ? string.Format("{0}", torqueTarget) : "x̅   "; } }

        [XmlIgnore]
        public string TorqueMaxString { get { return (torqueMax != 0) ? string.Format("{0}", torqueMax) : string.Format("+{0}%", Global.defaultTorqueTolerance); } }

        [XmlIgnore]
        public string TorqueMulString { get { return string.Format("{0}×", torqueMultiplier); } }

        /// <summary>
        /// Angle strings append " °" to explicit values and use Global.defaultAngleTolerance for
        /// zero limits.
        /// </summary>
        [XmlIgnore]
        public string AngleMinString { get { return (angleMin != 0) ? string.Format("{0} °", angleMin) : string.Format("-{0}%", Global.defaultAngleTolerance); } }

        [XmlIgnore]
        public string AngleTargetString { get { return (angleTarget != 0) ? string.Format("{0} °", angleTarget) : "x̅   "; } }

        [XmlIgnore]
        public string AngleMaxString { get { return (angleMax != 0) ? string.Format("{0} °", angleMax) : string.Format("+{0}%", Global.defaultAngleTolerance); } }

        [XmlIgnore]
        public string AngleMulString { get { return string.Format("{0}×", angleMultiplier); } }

        /// <summary>
        /// A zero length shows the localized default text instead of a millimetre value.
        /// </summary>
        [XmlIgnore]
        public string ExtLenString { get { return (extLen != 0) ? string.Format("{0} mm", extLen) : Global.GetLoc("Tightenings_ExtLenDefault"); } }

        /// <summary>
        /// Not persisted; raised by the ChangeState setter.
        /// </summary>
        [XmlIgnore]
        [ExtNotify(false)]
        public string ChangeStateString { get { return Global.GetChangeStateName(ChangeState); } }

        /// <summary>
        /// Builds a one-line summary: batch prefix, then the torque part (skipped for type JNA),
        /// the angle part (skipped for type JNT), and optional extension, fix and multiplier parts.
        /// Each part ends in two spaces, which the final Trim removes at the end.
        /// </summary>
        [XmlIgnore]
        public string DataString
        {
            get
            {
                string s = "";
                // A count above 1 prints as, e.g., "3× " and a count of 1 prints nothing. For
                // Pset, only 0 with Global.batchSize0IsInfinite prints ∞; for Tightening, only
                // negative values do.
                if (this.batchSize > 1)
                    s += string.Format("{0}× ", this.batchSize);
                else
                {
                    if (this.tighteningType == GmTighteningType.Pset)
                    {
                        if (this.batchSize == 0 && Global.batchSize0IsInfinite)
                            s += "∞× ";
                    }
                    else
                    {
                        if (this.batchSize < 0)
                            s += "∞× ";
                    }
                }
                if (this.type != MeasureType.GmMeasureType.JNA)
                {
                    // There are three layouts. Min 0, max 0, target 25 gives 25 plus the unit. Min
                    // 20, max 30, target 0 gives 20-30 plus the unit. Min 20, target 25, max 0
                    // gives 20/25/% plus the unit.
                    if (this.TorqueMin == 0 && this.torqueMax == 0)
                    {
                        s += this.TorqueTargetString.Trim();
                        s += this.UnitString + "  ";
                    }
                    else if (this.TorqueMin != 0 && this.torqueMax != 0 && this.torqueTarget == 0)
                    {
                        s += (string.Format("{0}-{1}", this.TorqueMin, this.torqueMax));
                        s += this.UnitString + "  ";
                    }
                    else
                    {
                        s += (this.TorqueMin == 0 ? "%" : this.TorqueMin.ToString());
                        s += "/";
                        s += this.TorqueTargetString.Trim();
                        s += "/";
                        s += (this.torqueMax == 0 ? "%" : this.torqueMax.ToString());
                        s += this.UnitString + "  ";
                    }
                }

                if (this.type != MeasureType.GmMeasureType.JNT)
                {
                    if (this.angleMin == 0 && this.angleMax == 0)
                    {
                        // The ° is removed from AngleTargetString and added once afterwards, so
                        // target 30 gives 30° and a zero target gives x̅°.
                        s += this.AngleTargetString.Replace("°", "").Trim();
                        s += "°  ";
                    }
                    else if (this.angleMin != 0 && this.angleMax != 0 && this.angleTarget == 0)
                    {
                        s += (string.Format("{0}-{1}", this.angleMin, this.angleMax));
                        s += "°  ";
                    }
                    else
                    {
                        s += (this.angleMin == 0 ? "%" : this.angleMin.ToString());
                        s += "/";
                        s += this.AngleTargetString.Replace("°", "").Trim();
                        s += "/";
                        s += (this.angleMax == 0 ? "%" : this.angleMax.ToString());
                        s += "°  ";
                    }
                }
                if (this.extLen != 0)
                    s += string.Format("Ext:{0}mm  ", this.extLen);

                // For example, fix torque 5 and angle 10 print as Fix:5, the unit name, then /10°.
                if (Global.settings.EnableFixingDetection)
                {
                    if (this.torqueFix != 0 || this.angleFix != 0)
                        s += string.Format("Fix:{0}{1}/{2}°  ", this.torqueFix, this.UnitString, this.angleFix);
                }

                // Compares the raw fields, so multipliers of 0 or 1 print nothing.
                if (Global.settings.EnableMultiplier)
                {
                    if (this.torqueMultiplier > 1 || this.angleMultiplier > 1)
                        s += string.Format("Mul:{0}/{1}×", this.torqueMultiplier, this.angleMultiplier);
                }
                return s.Trim();
            }
        }

        /// <summary>
        /// For example, 5 gives "5", -1 gives ∞, and 0 gives ∞ when Global.batchSize0IsInfinite is
        /// set and an empty string otherwise. Unlike DataString, this ignores tighteningType.
        /// </summary>
        [XmlIgnore]
        public string BatchSizeString
        {
            get
            {
                if (BatchSize > 0)
                    return BatchSize.ToString();

                if (Global.batchSize0IsInfinite || BatchSize < 0)
                    return "∞";
                return "";
            }
        }

        /// <summary>
        /// A sort key that matches BatchSizeString: infinite batches get 999999 so they sort after
        /// normal counts, and empty ones get 0.
        /// </summary>
        [XmlIgnore]
        public int BatchSizeSort
        {
            get
            {
                if (BatchSize > 0)
                    return BatchSize;

                if (Global.batchSize0IsInfinite || BatchSize < 0)
                    return 9999_99;
                return 0;
            }
        }

        [XmlIgnore]
        public string LockedString
        {
            get 
            { 
                if (Locked)
                    return "X";
                else
                    return " "; 
            }
        }

        [XmlIgnore]
        public string UnitString
        {
            get { return MeasureUnit.GetUnitName(Unit); }
        }

        [XmlIgnore]
        public DateTime TimeStamp { get; set; }

        [XmlIgnore]
        public bool MeasureIO { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing without subscribers, so values set in constructors or while XmlSerializer
        /// fills a new instance neither enable Save nor change ChangeState. With subscribers, it
        /// raises the property and DataString and enables Save. For items that are not New, it asks
        /// ExtNotifyAttribute.IsExtNotify whether this property counts as an edit before marking
        /// the item Changed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                PropertyChanged(this, new PropertyChangedEventArgs("DataString"));
                Global.menuMain.ActivateSave();
                if (ChangeState != GmChangeState.New)
                {
                    if (ExtNotifyAttribute.IsExtNotify(this, propertyName, true))
                        ChangeState = GmChangeState.Changed;
                }
            }
        }

        private void ChangeStateSet()
        {
            // Any state other than Unchanged enables the controller update button. Nothing here
            // disables it again.
            if (ChangeState != GmChangeState.Unchanged)
                Global.menuTightenings.UpdateController_Button.IsEnabled = true;
        }

        /// <summary>
        /// Stored multipliers start at 1, so new items and XML that omits them hold 1 in the raw
        /// fields too.
        /// </summary>
        public GmTightening()
        {
            tighteningType = GmTighteningType.Tightening;
            TorqueMultiplier = 1;
            AngleMultiplier = 1;
        }

        /// <summary>
        /// A new item with Click mode and Nm unit; its limits stay 0, which the display strings
        /// show as defaults.
        /// </summary>
        public GmTightening(int id) : this()
        {
            Id = id;
            Locked = false;
            Mode = MeasureMode.GmMeasureMode.Click;
            Unit = MeasureUnit.GmUnit.Nm;
        }

        /// <summary>
        /// Copies the settings of old under a new id. IsPartOfDialog, ImageAssist, ChangeState,
        /// TimeStamp and MeasureIO are not copied. Multipliers are read through old's getters, so a
        /// stored 0 arrives as 1.
        /// </summary>
        public GmTightening(int id, GmTightening old) : this()
        {
            Id = id;
            Locked = old.Locked;
            Name = old.Name;
            ToolRef = old.ToolRef;
            Type = old.Type;
            Mode = old.Mode;
            Unit = old.Unit;
            BatchSize = old.BatchSize;
            TorqueMin = old.TorqueMin;
            TorqueTarget = old.TorqueTarget;
            TorqueMax = old.TorqueMax;
            TorqueSnug = old.TorqueSnug;
            TorqueFix = old.TorqueFix;
            TorqueMultiplier = old.TorqueMultiplier;
            AngleMin = old.AngleMin;
            AngleTarget = old.AngleTarget;
            AngleMax = old.AngleMax;
            AngleFix = old.AngleFix;
            AngleMultiplier = old.AngleMultiplier;
            this.tighteningType = old.tighteningType;
            this.extLen = old.extLen;
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the PropertyChanged delegate and the
        /// ImageAssist reference. The clone therefore notifies the same handlers and shares the
        /// same entry.
        /// </summary>
        public GmTightening Clone()
        {
            return (GmTightening)this.MemberwiseClone();
        }

        /// <summary>
        /// Replaces the shared assist entry with its DeepClone through the setter; all other
        /// reference members stay shared with the source.
        /// </summary>
        public GmTightening DeepClone()
        {
            var clone = Clone();
            clone.ImageAssist = ImageAssist?.DeepClone();
            return clone;
        }
    }
}
