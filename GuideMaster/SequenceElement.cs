/*
 * Base class for the steps of a sequence. Its XmlInclude list lets XmlSerializer write and read
 * GmTool and the six SE_ subtypes inside SequenceElement collections. It keeps the tool as a
 * ToolId plus a copied serial number, type and name, along with the tightening, the element type,
 * execution timing and result, and display properties that raise PropertyChanged. Send picks the
 * transport from the global connection type and records start time, end time and success around
 * the overridable SendViaOpenProtocol or SendViaCmd. The virtual hooks here do nothing or return
 * false or an empty string, leaving behaviour to subclasses. A change of NewStatus is passed to
 * the static StatusChanged event and to the Execution delegate.
 */
using ControllerCore766;
using AlredorBasics;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace GuideMaster
{
    [Serializable()]
    [XmlInclude(typeof(GmTool))]
    [XmlInclude(typeof(SE_Wait))]
    [XmlInclude(typeof(SE_Text))]
    [XmlInclude(typeof(SE_Tightening))]
    [XmlInclude(typeof(SE_Condition))]
    [XmlInclude(typeof(SE_Action))]
    [XmlInclude(typeof(SE_Dialog))]
    public class SequenceElement : INotifyPropertyChanged
    {
        public int Number { get; set; }                         // Number of the SequenceElement
        private int toolId;                                     // ID of the tool in the GmTool repository
        public int ToolId                                       // ID of the tool in the GmTool repository
        {
            get { return toolId; }
            set
            {
                // ToolStringSerNum is derived from ToolId, so both names are notified when the id
                // changes.
                if (value != toolId)
                {
                    toolId = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ToolStringSerNum");
                }
            }
        }
        /// <summary>
        /// XmlSerializer skips a member whose matching XxxSpecified property is false, so a null
        /// ToolSerNum or ToolType is left out of the XML.
        /// </summary>
        [XmlIgnore] public bool ToolSerNumSpecified => ToolSerNum != null;
        public int? ToolSerNum { get; set; }                    // serial number of tool, from StwService
        [XmlIgnore] public bool ToolTypeSpecified => ToolType != null;
        public Wrench.WrenchType? ToolType { get; set; }        // type of tool, from StwService
        public String ToolName { get; set; }                    // name of the tool, e.g. 'Pset: 2021' or 'Model/Name (SerNum)'
        /// <summary>
        /// Dialog elements write Tightening only when it carries an ImageAssist; other types write
        /// it whenever it is non-null.
        /// </summary>
        public bool TighteningSpecified => ElementType == SequenceElementType.Dialog ? Tightening?.ImageAssist != null : Tightening != null;

        private GmTightening _tightening;                       // Description of the tightening
        public GmTightening Tightening                          // Description of the tightening
        {
            get { return _tightening; }
            set
            {
                if (value != _tightening)
                {
                    _tightening = value;
                    NotifyPropertyChanged();
                    // Description is built from the tightening, so it is notified too.
                    NotifyPropertyChanged("Description");
                }
            }
        }
        [XmlIgnore] public ConditionSubType ResultConditionSubType { get; set; }    // Set when getting Mid0061, if the type is ElementType.Condition.
        public enum ConditionSubType { Unset, Pass, Fail, Low, High, Ok, Home, Menu, Tare, Timeout, Fixed }

        public SequenceElementType ElementType { get; set; }  // Sets the Typ of the SequenceElement 
        [XmlIgnore] public string ElementTypeString => GetElementTypeString(null);

        private DateTime executionTimeStart, executionTimeEnd;
        private bool? executionSuccess;
        public DateTime ExecutionTimeStart { get => executionTimeStart; set { executionTimeStart = value; NotifyPropertyChanged(); } }  // Execution Start Time
        public DateTime ExecutionTimeEnd { get => executionTimeEnd; set { executionTimeEnd = value; NotifyPropertyChanged(); } }        // Execution End Time
        public bool? ExecutionSuccess { get => executionSuccess; set { executionSuccess = value; NotifyPropertyChanged(); } }           // Execution result

        public SequenceElement()
        {
            ElementType = SequenceElementType.Undefined;
            // The field is always null at this point, so every new element starts visible.
            // XmlSerializer then overwrites it with any stored value after construction.
            if (_visibleInExecution == null)
                _visibleInExecution = true;
        }

        private bool? _visibleInExecution;
        public bool? VisibleInExecution                       // first/all element are visible
        {
            get => _visibleInExecution;
            set
            {
                if (value != _visibleInExecution)
                {
                    _visibleInExecution = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This property and VisibilityInExecutionAlways are complementary. Tightening elements
        /// show the Always variant, and every other type shows the selectable one.
        /// </summary>
        public Visibility VisibilityInExecutionSelectable => ElementType == SequenceElementType.Tightening
            ? Visibility.Collapsed : Visibility.Visible;

        public Visibility VisibilityInExecutionAlways => ElementType != SequenceElementType.Tightening
            ? Visibility.Collapsed : Visibility.Visible;


        private ExtendedStatus _newStatus;
        [XmlIgnore] public ExtendedStatus NewStatus
        {
            get => _newStatus;
            set
            {
                // Only a different status raises PropertyChanged and StatusCallback, so setting
                // the same status twice notifies once.
                if (value != _newStatus)
                {
                    _newStatus = value;
                    NotifyPropertyChanged();
                    StatusCallback(this);
                }
            }
        }
        /// <summary>
        /// The event is static, so it is shared by all elements, and the changed element is passed
        /// as the sender.
        /// </summary>
        public static event EventHandler<EventArgs> StatusChanged;

        [XmlIgnore] public string ToolStringSerNum
        {
            get
            {
                // Condition and Dialog elements show "-". Others show the tool's FullName, or for
                // example "7: ?" when tool 7 is not found.
                if (ElementType == SequenceElementType.Condition || ElementType == SequenceElementType.Dialog)
                    return "-";
                GmTool tool = Global.GetTool(ToolId);
                return tool == null ? $"{ToolId}: ?" : tool.FullName;
            }
        }

        [XmlIgnore] public string Description
        {
            get
            {
                // Every type except Condition is indented by IndentSize spaces; IndentSize 3 gives
                // "   " before the text. GetDescription(null) binds to the one-parameter overload,
                // which in this class asks for DescriptionOptions.All.
                bool indentPossible = false;
                string indentString = "";
                if (ElementType != SequenceElementType.Condition)
                    indentPossible = true;
                if (indentPossible && indentSize > 0)
                    indentString = " ".PadRight(IndentSize);
                return indentString + GetDescription(null);
            }
        }

        private int indentSize;
        [XmlIgnore]
        public int IndentSize
        {
            get { return indentSize; }
            set
            {
                if (value != indentSize)
                {
                    indentSize = value;
                    // Only Description depends on the indent, so it is the one property notified.
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string GetElementTypeString(string language)
        {
            string resName;
            switch (ElementType)
            {
                case SequenceElementType.Tightening:
                    // For tightenings, a ToolId below 1000 is labelled as a Pset and higher ids as
                    // a tightening; ToolId 5 gives Misc_Pset. Undefined or unknown types return
                    // "-" without a resource lookup.
                    resName = ToolId < 1000 ? "Misc_Pset" : "Misc_Tightening";
                    break;
                case SequenceElementType.Action:
                    resName = "Sequences_Tab_Action";
                    break;
                case SequenceElementType.Text:
                    resName = "Sequences_Tab_Text";
                    break;
                case SequenceElementType.Wait:
                    resName = "Sequences_Tab_Wait";
                    break;
                case SequenceElementType.Condition:
                    resName = "Sequences_Tab_Condition";
                    break;
                case SequenceElementType.Dialog:
                    resName = "Seq_Type_Dialog";
                    break;
                default:
                    return "-";
            }
            return Global.GetLocL(resName, language);
        }

        public virtual void ClearResultValues()
        {
        }

        /// <summary>
        /// Both listeners are optional: the static event is raised first, then the Execution
        /// delegate receives the new status.
        /// </summary>
        void StatusCallback(SequenceElement element)
        {
            if (StatusChanged != null)
            {
                EventArgs eventArgs = new EventArgs();
                StatusChanged(element, eventArgs);
            }

            // new change via delegate
            Execution.statusCallbackDelegate?.Invoke(element.NewStatus);
        }

        public virtual SequenceElement Clone()
        {
            // MemberwiseClone is shallow. The clone shares the same GmTightening object and starts
            // with the same PropertyChanged handlers.
            return (SequenceElement)MemberwiseClone();
        }



        /// <summary>
        /// Default is Text and Input (value 6), and All sets the low eight bits.
        /// </summary>
        [Flags]
        public enum DescriptionOptions
        {
            Type = 1 << 0,
            Text = 1 << 1,
            Input = 1 << 2,
            Default = Text | Input,
            All = 0xFF
        }

        public virtual string GetDescription(string language = null)
        {
            return GetDescription(language, DescriptionOptions.All);
        }

        public virtual string GetDescription(string language = null, DescriptionOptions options = DescriptionOptions.Default)
        {
            return "";
        }

        public virtual ImageSource GetDescriptionImage()
        {
            return null;
        }

        public virtual bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            return false;
        }


        public virtual bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            return false;
        }

        /// <summary>
        /// Returns false without recording timing when the tool is unknown, or when no device is
        /// connected and the tool uses the Global connect type. For a tool controller it sends
        /// through the connection for the tool's port. The non-controller, non-XML case uses
        /// SendViaCmd. Both paths stamp start and end times and store the result in
        /// ExecutionSuccess, which notifies listeners.
        /// </summary>
        public bool Send(bool waitForResult = true)
        {
            MyDebug.MyDbg.WriteLine("SequenceElement.Send()");

            bool result;
            GmTool tool = Global.GetTool(ToolId);
            if (tool == null)
                return false;

            if (!Global.DeviceConnected && tool != null && tool.ConnectType == ConnectionType.Global)
                return false;

            if (Global.IsToolController(Global.currentConnectionType))
            {
                MyDebug.MyDbg.WriteLine($"using Tool SN: {tool.SerNum} Port: {tool.Port}");

                Connection connection = Global.connectionRepository.GetConnection(tool.Port);
                if (connection == null)
                {
                    MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"connection to port {tool.Port} not found");
                    return false;
                }

                ExecutionTimeStart = DateTime.Now;
                result = SendViaOpenProtocol(connection, tool, waitForResult);
                ExecutionTimeEnd = DateTime.Now;
                ExecutionSuccess = result;

                return result;
            }

            if (Global.IsXmlController(Global.currentConnectionType))
            {
                Global.NotYet();
                return false;
            }

            ExecutionTimeStart = DateTime.Now;
            result = SendViaCmd(tool, waitForResult);
            ExecutionTimeEnd = DateTime.Now;
            ExecutionSuccess = result;
            return result;
        }

        /// <summary>
        /// Aborts Send() when Connection is lost in the middle of an operation e.g. tightening
        /// </summary>
        public virtual void Abort()
        {
        }

        public virtual void UpdateGuiFromClass()
        {
        }
        public virtual void SetToDefault()
        {
        }

        public virtual void UpdateClassFromGui()
        {
        }
    }
}
