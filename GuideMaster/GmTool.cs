/*
 * Models one tool entry as a bindable, XML-serialisable object that holds a serial number, name,
 * unit, wrench type and the connection settings used to reach the tool. Every setter raises
 * PropertyChanged for its own property and for the derived display properties that depend on it.
 * Each raised notification also activates saving and can mark the tool as Changed. Display strings
 * such as ConnectionString, TypeString and RangeString are computed on every read from the stored
 * fields, and for the Global connection type also from the application settings. Properties marked
 * XmlIgnore, and those without a setter, are not written to the saved file.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;

using ControllerCore766;

using GuideMaster.Attributes;
using MyDebug;
using AlredorBasics;
using static GuideMaster.Global;


namespace GuideMaster
{
	[System.Serializable]
    public class GmTool : INotifyPropertyChanged
	{
        private int		serNum;
		private string	name;

		private MeasureUnit.GmUnit	unit;

		private int _port;
		private int portA;
		private int portB;

		private bool _isSelected;
		private bool _prefixSerNum;

		private string	_ipAddress;
		private int		_ipPort;

		private ControllerCore766.Wrench.WrenchType _type;

		private GmChangeState _changeState;

		/// <summary>
		/// Runtime-only flag that is not written to the XML file.
		/// </summary>
		[XmlIgnore]
		public bool Locked { get; set; }

		/// <summary>
		/// Single-character column text: "X" when Locked, otherwise a space.
		/// </summary>
		[XmlIgnore]
		public string LockedString
		{
			get
			{
				if (Locked == false)
				{
					return " ";
				}
				return "X";
			}
		}

		public int Id { get; set; }

        public int SerNum
        {
            get
            {
                return serNum;
            }

            set
            {
                // Notifications fire only when the value really changes, so repeated assignments
                // of the same value neither activate saving nor mark the tool as Changed.
                if (value != serNum)
                {
                    serNum = value;
                    NotifyPropertyChanged("SerNum");
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public MeasureUnit.GmUnit Unit
        {
            get
            {
                return unit;
            }

            set
            {
                if (value != unit)
                {
                    unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }

		public int Port
		{
			get
			{
				return _port;
			}
			set
			{
				if (value != _port)
				{
					_port = value;
					NotifyPropertyChanged("Port");
					// ConnectionString is derived from the ports, so bound views must also be told
					// to re-read it.
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}

		public int PortA
		{
			get
			{
				return portA;
			}
			set
			{
				if (value != portA)
				{
					portA = value;
					NotifyPropertyChanged("PortA");
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}

		public int PortB
		{
			get
			{
				return portB;
			}
			set
			{
				if (value != portB)
				{
					portB = value;
					NotifyPropertyChanged("PortB");
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}

		[XmlIgnore]
		public string ConnectionString
		{
			get
			{
				// Holds the display name of the assigned connection type, or empty when there is
				// none; each case below appends its port details to it.
				string connectString = Global.GetConnectionName(ConnectType) ?? "";
				string connectionString;

				switch (ConnectType)
				{
					// Example: Controller766 with Port 3 yields the name followed by ": 3";
					// RalreTro with PortA 1 and PortB 2 yields the name followed by ": 1/2".
					case ConnectionType.Controller766:
						connectionString = string.Format("{0}: {1}", connectString, Port);
						break;
					case ConnectionType.RalreTro:
						connectionString = string.Format("{0}: {1}/{2}", connectString, PortA, PortB);
						break;
                    case ConnectionType.TcpIp:
                        // With no address and port 0 only the name is shown, instead of a dangling
                        // "name: :0".
                        if (string.IsNullOrEmpty(IpAddress) && IpPort == 0)
                        {
                            connectionString = connectString ?? "";
                        }
                        else
                        {
                            connectionString = string.Format("{0}: {1}:{2}", connectString, IpAddress, IpPort);
                        }
                        break;
					// Global tools show the device type configured in the settings; for TCP/IP the
					// address and port come from the settings, not from this tool's IpAddress and
					// IpPort.
					case ConnectionType.Global:
						if (CurrentConnectionType == ConnectionType.Controller766)
						{
							connectionString = string.Format("{0}: {1}", Global.GetConnectionName(CurrentConnectionType), Port);
						}
						else if (CurrentConnectionType == ConnectionType.RalreTro)
						{
							connectionString = string.Format("{0}: {1}/{2}", Global.GetConnectionName(CurrentConnectionType), PortA, PortB);
						}
						else if (CurrentConnectionType == ConnectionType.TcpIp)
						{
							connectionString = Global.GetConnectionName(CurrentConnectionType) + ": " + Global.settings.TcpIp.IpAddress + ":" + Global.settings.TcpIp.PortNumber;
						}
						else
						{
							// Any other configured type shows the Global name followed by the name
							// of the configured type.
							connectionString = Global.GetConnectionName(ConnectionType.Global) + ": " + Global.GetConnectionName(CurrentConnectionType);
						}
						break;
					default:
						connectionString = connectString ?? "";
						break;
				}

				// The marker suffix follows the PrefixSerNum rule, so it never appears for Global
				// or WrenchViaCable tools.
				if (PrefixSerNum)
				{
					connectionString += "\u00AD\u00AD\u00AD\u00AD\u2006ᴺ";
				}
				return connectionString;
			}
		}

		/// <summary>
		/// A new tool follows the globally configured connection until a specific type is assigned.
		/// </summary>
		ConnectionType _connectType = ConnectionType.Global;
		[ExtNotify(false)]
		public ConnectionType ConnectType
		{
			get
			{
				return _connectType;
			}

			set
			{
				// Changing the type alters ConnectionString, the effective PrefixSerNum, whether
				// that flag can be edited and which port fields are visible, so all of these are
				// announced again.
				if (value != _connectType)
				{
					_connectType = value;
					NotifyPropertyChanged("ConnectType");
					NotifyPropertyChanged("ConnectionString");
					NotifyPropertyChanged("PrefixSerNum");
					NotifyPropertyChanged("PrefixSerNumEnabled");
					NotifyVisibilities();
				}
			}
		}

		/// <summary>
		/// Resolves Global to the device type stored in the settings, cast by numeric value; any
		/// other type is returned unchanged.
		/// </summary>
		private ConnectionType CurrentConnectionType
		{
			get
			{
				return (ConnectType == ConnectionType.Global) ? (ConnectionType)Global.settings.ConnectedDeviceType : ConnectType;
			}
		}

		/// <summary>
		/// Each visibility flag requires the row to be selected and the effective connection type
		/// to match.
		/// </summary>
		[ExtNotify(false)]
		public bool Port1IsVisible
		{
			get
			{
				return IsSelected && CurrentConnectionType == ConnectionType.Controller766;
			}
		}

		[ExtNotify(false)]
		public bool Port2IsVisible
		{
			get
			{
				return IsSelected && CurrentConnectionType == ConnectionType.RalreTro;
			}
		}

		/// <summary>
		/// Unlike the two port flags, this one checks the assigned ConnectType, so a Global tool
		/// never shows IP fields even when the settings select TCP/IP.
		/// </summary>
		[ExtNotify(false)]
		public bool IpIsVisible
		{
			get
			{
				return IsSelected && ConnectType == ConnectionType.TcpIp;
			}
		}

		[XmlIgnore]
		[ExtNotify(false)]
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}

			set
			{
				if (value != _isSelected)
				{
					_isSelected = value;
					NotifyPropertyChanged("IsSelected");
					NotifyVisibilities();
				}
			}
		}

		[ExtNotify(false)]
		public bool PrefixSerNum
		{
			get
			{
				// Only TCP/IP tools use the stored flag: WrenchViaCable and Global always read
				// false and every other type reads true. Setting the flag therefore has no visible
				// effect outside TCP/IP, which matches PrefixSerNumEnabled.
				switch (ConnectType)
				{
					case ConnectionType.WrenchViaCable:
						return false;
					case ConnectionType.TcpIp:
						return _prefixSerNum;
					case ConnectionType.Global:
						return false;
					default:
						return true;
				}

			}
			set
			{
				if (value != _prefixSerNum)
				{
					_prefixSerNum = value;
					NotifyPropertyChanged("PrefixSerNum");
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}

		public bool PrefixSerNumEnabled
		{
			get
			{
				return ConnectType == ConnectionType.TcpIp;
			}
		}

		public string IpAddress
		{
			get
			{
				return _ipAddress;
			}
			set
			{
				if (value != _ipAddress)
				{
					_ipAddress = value;
					NotifyPropertyChanged("IpAddress");
					NotifyPropertyChanged("ConnectionString");
				}
			}
		}

        public int IpPort
        {
            get
            {
                return _ipPort;
            }
            set
            {
                if (value != _ipPort)
                {
                    _ipPort = value;
                    NotifyPropertyChanged("IpPort");
                    NotifyPropertyChanged("ConnectionString");
                }
            }
        }

        public ControllerCore766.Wrench.WrenchType Type
        {
            get
            {
                return _type;
            }

            set
            {
                if (value != _type)
                {
                    _type = value;
                    NotifyPropertyChanged("Type");
                    NotifyPropertyChanged("TypeString");
                    NotifyPropertyChanged("SizeString");
                    NotifyPropertyChanged("RangeString");
                }
            }
        }

		[XmlIgnore]
		public ControllerCore766.Wrench.WrenchModel Model { get; set; }

		[XmlIgnore]
		[ExtNotify(false)]
		public GmChangeState ChangeState
		{
			get
			{
				return _changeState;
			}

			set
			{
				if (value != _changeState)
				{
					_changeState = value;
					NotifyPropertyChanged("ChangeStateString");
					ChangeStateSet();
				}
			}
		}

		[XmlIgnore]
		[ExtNotify(false)]
		public string ChangeStateString
		{
			get
			{
				return Global.GetChangeStateName(ChangeState);
			}
		}


		[XmlIgnore]
		public string TypeString
		{
			get
			{
				// A Wrench is built on every read, and the unit enum is cast by numeric value into
				// the controller's unit enum.
				var tool = new ControllerCore766.Wrench(this.Type, (ControllerCore766.Constants.Units)this.Unit);

				return tool.Name ?? "";
			}
		}

		[XmlIgnore]
		public string SizeString
		{
			get
			{
				return ControllerCore766.Wrench.GetSizeString(this.Type);
			}
		}
        
		/// <summary>
		/// Sorting by size and sorting by range both use the numeric wrench type.
		/// </summary>
		[XmlIgnore]
		public int SizeSortValue
		{
			get
			{
				return (int)this.Type;
			}
		}

		[XmlIgnore]
        public string FullName
        {
            get
            {
				// Example: Name "A", Port 2, TypeString "T" and SerNum 15 give "A@2: T 15"; port 0
				// and serial number 0 are omitted, and a null Name counts as empty.
				string fullName = string.IsNullOrEmpty(Name) ? "" : (Name ?? "");
                fullName += (Port != 0) ? string.Format("@{0}", Port) : "";
                fullName += ": " + TypeString;
                if (SerNum != 0)
                {
                    fullName += string.Format(" {0}", SerNum);
                }
                if (ConnectType != ConnectionType.Global)
                {
                    // add ꜛ
                    fullName += "\u00AD\u00AD\u00AD\u00AD\u2006ꜛ";
                }
                return fullName;
            }
        }

		[XmlIgnore]
        public string RangeString
		{
			get
			{
				var tool = new ControllerCore766.Wrench(this.Type, (ControllerCore766.Constants.Units)this.Unit);

				// The range uses the wrench's own Min, Max and unit, cast back to the tool unit
				// enum to look up its name.
				return string.Format("{0} - {1} {2}", tool.Min, tool.Max, MeasureUnit.GetUnitName((MeasureUnit.GmUnit)tool.Unit));
			}
		}

		[XmlIgnore]
		public int RangeSortValue
		{
			get
			{
				return (int)this.Type;
			}
		}

		[XmlIgnore]
		public double MaxRange
		{
			get
			{
				var tool = new ControllerCore766.Wrench(this.Type, (ControllerCore766.Constants.Units)this.Unit);

				return tool.Max;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Nothing happens when no handler is attached, so assignments made before binding, as in
		/// the constructors or during deserialisation, neither activate saving nor mark the tool as
		/// Changed.
		/// </summary>
		void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				Global.menuMain.ActivateSave();
                if (this.ChangeState == GmChangeState.New)
                {
                    // do not mark new tools as changed
                    return;
                }
				// IsExtNotify decides per property name whether a change counts as an edit. The
				// properties marked ExtNotify(false) here, such as IsSelected, ConnectType and the
				// visibility flags, are declared not to mark the tool. ChangeStateString, which
				// the ChangeState setter announces, is one of them.
				if (ExtNotifyAttribute.IsExtNotify(this, propertyName, true))
				{
					this.ChangeState = GmChangeState.Changed;
				}
			}
		}

		/// <summary>
		/// Lets the tools menu refresh its controller-update button whenever the change state
		/// changes; this is skipped while that menu does not exist.
		/// </summary>
		private void ChangeStateSet()
		{
			if (Global.menuTools != null)
			{
				Global.menuTools.UpdateControllerUpdateButton();
			}
		}

		/// <summary>
		/// Called whenever IsSelected or ConnectType changes, since every visibility flag depends
		/// on one of them.
		/// </summary>
		void NotifyVisibilities()
		{
			NotifyPropertyChanged("Port1IsVisible");
			NotifyPropertyChanged("Port2IsVisible");
			NotifyPropertyChanged("IpIsVisible");
		}

		/// <summary>
		/// Parameterless constructor, which XmlSerializer needs in order to create instances when
		/// loading.
		/// </summary>
		public GmTool()
		{
			// -1 stands for "no type".
			this.Type = ControllerCore766.Wrench.WrenchType.Unknown;
            this.Unit = MeasureUnit.GmUnit.Nm;
			this.Name = "";
			this.Port = 0;
		}

		/// <summary>
		/// Parses the serial number text and defers to the int? overload; unlike the default
		/// constructor, this path leaves Name and Port at their field defaults.
		/// </summary>
		public GmTool(ControllerCore766.Wrench.WrenchType? type, MeasureUnit.GmUnit unit, string serNum) : this(type, unit, Parser.ParseInt(serNum))
		{ }

		public GmTool(ControllerCore766.Wrench.WrenchType? type, MeasureUnit.GmUnit unit, int? serNum)
		{
			// A missing type becomes Unknown and a missing serial number becomes 0, the value that
			// FullName treats as absent.
			this.Type = type ?? ControllerCore766.Wrench.WrenchType.Unknown;
            this.Unit = unit;

            this.SerNum = serNum ?? 0;
		}

		/// <summary>
		/// Shallow copy: reference fields and the PropertyChanged handler list are shared with the
		/// original, so the original's handlers also receive the copy's notifications.
		/// </summary>
		public GmTool FlatCopy()
		{
			return (GmTool)MemberwiseClone();
		}

		/// <summary>
		/// Sends the command through the global connection manager, passing this tool as the one to
		/// address.
		/// </summary>
		public string SendGet(string commandString, bool verbose = true)
		{
			return Global.connectManager.SendGet(this, commandString, verbose);
		}
	}
}
