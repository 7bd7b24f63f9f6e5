using System;
using System.Collections.Generic;
using System.Linq;
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;

namespace ControllerCore766.OpenProtocol
{
	/// <summary>
	/// Builds the interpreter with every standard message plus this program's custom messages 4201
	/// to 4214.
	/// </summary>
	public static class Init
	{
		public static MidInterpreter InitMidInterpreter()
		{
			MidInterpreter Intrp = new MidInterpreter();
			Intrp.UseAllMessages( InterpreterMode.Both );
			// Each custom MID must be registered here, or incoming messages with that number are
			// not parsed into their class.
			Intrp.UseCustomMessage( new Dictionary<int, Type>
			{
				{ Mid4201.MID, typeof(Mid4201) },
				{ Mid4202.MID, typeof(Mid4202) },
				{ Mid4203.MID, typeof(Mid4203) },
				{ Mid4204.MID, typeof(Mid4204) },
				{ Mid4205.MID, typeof(Mid4205) },
				{ Mid4206.MID, typeof(Mid4206) },
				{ Mid4207.MID, typeof(Mid4207) },
				{ Mid4208.MID, typeof(Mid4208) },
				{ Mid4209.MID, typeof(Mid4209) },
				{ Mid4210.MID, typeof(Mid4210) },
				{ Mid4211.MID, typeof(Mid4211) },
				{ Mid4212.MID, typeof(Mid4212) },
				{ Mid4213.MID, typeof(Mid4213) },
				{ Mid4214.MID, typeof(Mid4214) },

			} );
			return Intrp;
		}
	}


	/// <summary>
	///  openProtocol Message: 4201
	///  Mid KeepAlive
	///  Function: open protocol thread keep alive
	/// </summary>
	public class Mid4201 : Mid
	{
		/// <summary>
		/// Keep-alive carries no data fields, only the header.
		/// </summary>
		private const int LAST_REVISION = 1;
		public const int MID = 4201;

		public Mid4201() : base( MID, LAST_REVISION ) { }
	}

	/// <summary>
	///  openProtocol Message: 4202
	///  Mid ControllerSystemInfoRequest
	///  Function: Controller system info request
	/// </summary>
	public class Mid4202 : Mid
	{
		private readonly IValueConverter<int> _intConverter;
		private readonly IValueConverter<bool> _boolConverter;

		private const int LAST_REVISION = 1;
		public const int MID = 4202;

		public enum DataFields
		{
			OPERATING_SYSTEM,
			HARDWARE_TYPE,
			SYSTEM_SIZE,
			CONTROLLER_SYSTEM,
			MAC_ADDRESS,
			LICENSE_OKAY,
			DHCP_ACTIVE,
		}

		public enum OsType {
			unknown = 0,
			Windows = 1,
			Linux = 2,
			// name used by GuideMaster
			Unknown = unknown,
		}
		public enum HwType
		{
			unknown = 0,
			Computer = 1,
			Controller = 2,
			// names used by GuideMaster
			Unknown = unknown,
			WindowsPC = Computer,
			Hardware = Controller,
		}

		// default-Konstruktor
		public Mid4202() : this( LAST_REVISION )
		{

		}

		public Mid4202( int revision ) : base( MID, revision )
		{
			_intConverter = new Int32Converter();
			_boolConverter = new BoolConverter();
		}

		/// <summary>
		/// Field 4 is the MAC address: 17 characters at position 33, room for six hex pairs with
		/// separators.
		/// </summary>
		public string MacAddress // id: 4, pos: 33
		{
			get => GetField( 1, (int)DataFields.MAC_ADDRESS ).Value; set => GetField( 1, (int)DataFields.MAC_ADDRESS ).SetValue( value );
		}

		public OsType OperatingSystem // id: 0, pos: 20
		{
			get => (OsType)GetField( 1, (int)DataFields.OPERATING_SYSTEM ).GetValue( _intConverter ); set => GetField( 1, (int)DataFields.OPERATING_SYSTEM ).SetValue( _intConverter, (int)value );
		}

		public HwType HardwareType // id: 1, pos: 23
		{
			get => (HwType)GetField( 1, (int)DataFields.HARDWARE_TYPE ).GetValue( _intConverter ); set => GetField( 1, (int)DataFields.HARDWARE_TYPE ).SetValue( _intConverter, (int)value );
		}

		public bool SystemSize64 // id: 2, pos: 26
		{
			get => GetField( 1, (int)DataFields.SYSTEM_SIZE ).GetValue( _boolConverter ); set => GetField( 1, (int)DataFields.SYSTEM_SIZE ).SetValue( _boolConverter, value );
		}

		public int ControllerSystem // id: 3, pos: 29
		{
			get => GetField( 1, (int)DataFields.CONTROLLER_SYSTEM ).GetValue( _intConverter ); set => GetField( 1, (int)DataFields.CONTROLLER_SYSTEM ).SetValue( _intConverter, value );
		}

		public bool LicenseOkay // id: 5, pos: 52
		{
			get => GetField( 1, 5 ).GetValue( _boolConverter ); set => GetField( 1, 5 ).SetValue( _boolConverter, value );
		}

		public bool DhcpActive // id: 6, pos: 55
		{
			get => GetField( 1, (int)DataFields.DHCP_ACTIVE ).GetValue( _boolConverter ); set => GetField( 1, (int)DataFields.DHCP_ACTIVE ).SetValue( _boolConverter, value );
		}

		/// <summary>
		/// Each field starts three characters after the previous one ends; the positions here and
		/// in the other messages keep that spacing.
		/// </summary>
		protected override Dictionary<int, List<DataField>> RegisterDatafields()
		{
			return new Dictionary<int, List<DataField>>()
			{
				{
					1, new List<DataField>()
					{
						new DataField( (int)DataFields.OPERATING_SYSTEM, 20, 1, true),
						new DataField( (int)DataFields.HARDWARE_TYPE, 23, 1, true),
						new DataField( (int)DataFields.SYSTEM_SIZE, 26, 1, true),
						new DataField( (int)DataFields.CONTROLLER_SYSTEM, 29,2,'0',DataField.PaddingOrientations.LeftPadded, true),
						new DataField( (int)DataFields.MAC_ADDRESS, 33,17, true),
						new DataField( (int)DataFields.LICENSE_OKAY, 52,1, true),
						new DataField( (int)DataFields.DHCP_ACTIVE, 55,1, true),
					}
				}
			};
		}
	}

	/// <summary>
	/// openProtocol Message: 4203
	/// Mid ControllerIdentificationInfo
	/// Function: Controller identification information
	/// </summary>
	public class Mid4203 : Mid
	{
		private const int LAST_REVISION = 1;
		public const int MID = 4203;

		public enum DataFields
		{
			COMPANY_NAME,
			SOFTWARE_NAME,
			SOFTWARE_VERSION,
			INFORMATION,
		}

		// default-Konstruktor
		public Mid4203() : this( LAST_REVISION )
		{
		}

		public Mid4203( int revision ) : base( MID, revision )
		{
			// Fields start empty so reading a property before setting it does not see a missing
			// value.
			CompanyName = "";
			SoftwareName = "";
			SoftwareVersion = "";
			Information = "";
		}

		public string CompanyName // id: 0, pos: 20
		{
			get => GetField( 1, (int)DataFields.COMPANY_NAME ).Value; set => GetField( 1, (int)DataFields.COMPANY_NAME ).SetValue( value );
		}

		public string SoftwareName
		{
			get => GetField( 1, (int)DataFields.SOFTWARE_NAME ).Value; set => GetField( 1, (int)DataFields.SOFTWARE_NAME ).SetValue( value );
		}
		
		public string SoftwareVersion
		{
			get => GetField( 1, (int)DataFields.SOFTWARE_VERSION ).Value; set => GetField( 1, (int)DataFields.SOFTWARE_VERSION ).SetValue( value );
		}

		public string Information
		{
			get => GetField( 1, (int)DataFields.INFORMATION ).Value; set => GetField( 1, (int)DataFields.INFORMATION ).SetValue( value );
		}

		protected override Dictionary<int, List<DataField>> RegisterDatafields()
		{
			return new Dictionary<int, List<DataField>>()
			{
				{
					1, new List<DataField>()
					{
						new DataField( (int)DataFields.COMPANY_NAME, 20, 25, true),
						new DataField( (int)DataFields.SOFTWARE_NAME, 47, 25,true),
						new DataField( (int)DataFields.SOFTWARE_VERSION, 74, 15, true),
						new DataField( (int)DataFields.INFORMATION, 91, 50, true)
					}
				}
			};
		}
	}

	/// <summary>
	/// openProtocol Message: 4204
	/// Mid ControllerParameterSetIDListRequest
	/// Function: Controller parameter set id list request
	/// </summary>
	public class Mid4204 : Mid
	{
		private readonly IValueConverter<int> _intConverter;

		private const int LAST_REVISION = 1;
		public const int MID = 4204;

		public enum DataFields
		{
			PSET_ID,
		}

		// default-Konstruktor
		public Mid4204() : this( LAST_REVISION )
		{
		}

		public Mid4204( int revision ) : base( MID, revision )
		{
			_intConverter = new Int32Converter();
		}

		public int PsetId // id: 0, pos: 20
		{
			get => GetField( 1, (int)DataFields.PSET_ID ).GetValue( _intConverter ); set => GetField( 1, (int)DataFields.PSET_ID ).SetValue( _intConverter, value );
		}

		protected override Dictionary<int, List<DataField>> RegisterDatafields()
		{
			return new Dictionary<int, List<DataField>>()
			{
				{
					1, new List<DataField>()
					{
						new DataField( (int)DataFields.PSET_ID, 20, 3, true),
					}
				}
			};
		}
	}

	/// <summary>
	/// openProtocol Message: 4205
	/// Mid SetParameterSet
	/// Function: Select parameter set, configure its data and require subscriptions
	/// </summary>
	public partial class Mid4205 : Mid, OpenProtocolInterpreter.ParameterSet.IParameterSet, IController
	{
		private readonly IValueConverter<int> _intConverter;
		private readonly IValueConverter<decimal> _decimalConverter;

		private const int LAST_REVISION = 1;
		public const int MID = 4205;

		public enum DataFields
		{
			PARAMETER_SET_ID,           //Parameter set ID
			PARAMETER_SET_NAME,         //Parameter set Name
			ROTATION_DIRECTION,         //Rotation direction(0 = Default, 1 = Clockwise, 2 = Counter clockwise)
			BATCH_SIZE,                 //Batch Size
			MIN_TORQUE,                 //Minimum torque
			MAX_TORQUE,                 //Maximum torque
			TORQUE_FINAL_TARGET,        //Torque final target
			MIN_ANGLE,                  //Minimum angle
			MAX_ANGLE,                  //Maximum angle
			ANGLE_FINAL_TARGET,         //Angle final target
			ANGLE_SNUG_POINT,           //Snug Point Angle
			TORQUE_FIX,                 //Torque + Fix On
			ANGLE_FIX,                  //TQ+Angle - Fix On multiplier
			EXTENSION_LENGTH,           //Extension Length

			TOOL_REFERENCE,             //Tool Reference(Fixed to 0)
			TIGHTENING_TYPE,            //Tightening type(0 = Tq only, 1 = TQ + Angle, 2 = Angle only, 3 = TQ + Fix, 4 = TQ + Angle - Fix On)
			MEASURING_MODE,             //Measuring Mode(0 = Peak, 1 = Drag, 2 = Untill Max, 3 = Compacting)
			UNIT                        //Unit: (0 = Default, 1 = Nm, 2 = lb-ft, 3 = lb-in, 4 = Mt)
		}

		// default-Konstruktor
		public Mid4205() : this( LAST_REVISION )
		{
		}

		public Mid4205( int revision ) : base( MID, revision )
		{
			_intConverter = new Int32Converter();
			// Decimal fields are written with two decimal places, truncated rather than rounded.
			_decimalConverter = new DecimalTrucatedConverter( 2 );
		}

		// constructor with all parameter
		public Mid4205(
			int parameterSetId,
			string parameterSetName,
			RotationDirection rotationDirection,
			int batchSize,
			decimal minTorque,
			decimal maxTorque,
			decimal torqueFinalTarget,
			int minAngle,
			int maxAngle,
			int angleFinalTarget,
			decimal angleSnugPoint,
			decimal torqueFix,
			decimal angleFix,
			decimal extensionLength,
			int revision
		) : this( revision )
		{
			// Tool reference, tightening type, measuring mode and unit are not set here and keep
			// their defaults.
			ParameterSetId = parameterSetId;                    // PARAMETER_SET_ID,        //Parameter set ID
			ParameterSetName = parameterSetName;                // PARAMETER_SET_NAME,      //Parameter set Name
			RotationDirection = rotationDirection;              // ROTATION_DIRECTION,      //Rotation direction(0 = Default, 1 = Clockwise, 2 = Counter clockwise)
			BatchSize = batchSize;                              // BATCH_SIZE,              //Batch Size
			MinTorque = minTorque;                              // MIN_TORQUE,              //Minimum torque
			MaxTorque = maxTorque;                              // MAX_TORQUE,              //Maximum torque
			TorqueFinalTarget = torqueFinalTarget;              // TORQUE_FINAL_TARGET,     //Torque final target
			MinAngle = minAngle;                                // MIN_ANGLE,               //Minimum angle
			MaxAngle = maxAngle;                                // MAX_ANGLE,               //Maximum angle
			AngleFinalTarget = angleFinalTarget;                // ANGLE_FINAL_TARGET,      //Angle final target
			AngleSnugPoint = angleSnugPoint;                    // ANGLE_SNUG_POINT,        //Snug Point Angle
			TorqueFix = torqueFix;                              // TORQUE_FIX,              //Torque + Fix On
			AngleFix = angleFix;                                // ANGLE_FIX,               //TQ+Angle - Fix On multiplier
			ExtensionLength = extensionLength;                  // EXTENSION_LENGTH,        //Extension Length
		}

		public string ParameterSetName // id: 1, pos: 25
		{
			get => GetField( 1, (int)DataFields.PARAMETER_SET_NAME ).Value; set => GetField( 1, (int)DataFields.PARAMETER_SET_NAME ).SetValue( value );
		}

		/// <summary>
		/// Returns true when errors were found, so true means the message is not valid.
		/// </summary>
		public bool Validate( out IEnumerable<string> errors )
		{
			var errorList = new List<string>();

			// The limits follow the field widths: 3 digits for the id, 2 for batch size, 5 for
			// angles.
			if ( ParameterSetId < 0 || ParameterSetId > 999 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "ParameterSetId", "Range: 000-999" ).Message );
			}

			// Names longer than 25 characters do not fit the name field.
			if ( ParameterSetName.Length > 25 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "ParameterSetName", "Max of 25 characters" ).Message );
			}
			if ( BatchSize < 0 || BatchSize > 99 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "BatchSize", "Range: 00-99" ).Message );
			}
			if ( MinAngle < 0 || MinAngle > 99999 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "MinAngle", "Range: 00000-99999" ).Message );
			}
			if ( MaxAngle < 0 || MaxAngle > 99999 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "MaxAngle", "Range: 00000-99999" ).Message );
			}
			if ( AngleFinalTarget < 0 || AngleFinalTarget > 99999 )
			{
				errorList.Add( new ArgumentOutOfRangeException( "AngleFinalTarget", "Range: 00000-99999" ).Message );
			}

			errors = errorList;

			return errors.Any();
		}

		protected override Dictionary<int, List<DataField>> RegisterDatafields()
		{
			return new Dictionary<int, List<DataField>>()
			{
				{
					1, new List<DataField>()
					{
						// Pset-Id, id: 0, pos: 20
						new DataField((int)DataFields.PARAMETER_SET_ID, 20, 3, '0', DataField.PaddingOrientations.LeftPadded, true),
						// pset name, id: 1, pos: 25
						new DataField((int)DataFields.PARAMETER_SET_NAME, 25, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
						// rotation direction, id: 2, pos: 52
						new DataField((int)DataFields.ROTATION_DIRECTION, 52, 1, '0', DataField.PaddingOrientations.RightPadded, true),
						// batch size, id: 3, pos: 55
						new DataField((int)DataFields.BATCH_SIZE, 55, 2, '0', DataField.PaddingOrientations.LeftPadded, true),
						// min torque, id: 4, pos: 59
						new DataField((int)DataFields.MIN_TORQUE, 59, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// max torque, id: 5, pos: 67
						new DataField((int)DataFields.MAX_TORQUE, 67, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// torque final target, id: 6, pos: 75
						new DataField((int)DataFields.TORQUE_FINAL_TARGET, 75, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// min angle, id: 7, pos: 83
						new DataField((int)DataFields.MIN_ANGLE, 83, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
						// max angle, id: 8, pos: 90
						new DataField((int)DataFields.MAX_ANGLE, 90, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
						// angle final target, id: 9, pos: 97
						new DataField((int)DataFields.ANGLE_FINAL_TARGET, 97, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
						// snug point angle, id: 10, pos: 104
						new DataField((int)DataFields.ANGLE_SNUG_POINT, 104, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// torque fix on, id: 11, pos: 112
						new DataField((int)DataFields.TORQUE_FIX, 112, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// angle fix on, id: 12, pos: 120
						new DataField((int)DataFields.ANGLE_FIX, 120, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// extension length, id: 13, pos: 128
						new DataField((int)DataFields.EXTENSION_LENGTH, 128, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
						// tool reference, id: 14, pos: 136
						new DataField((int)DataFields.TOOL_REFERENCE, 136, 3, '0', DataField.PaddingOrientations.LeftPadded, true),
						// tightening type, id: 15, pos: 141
						new DataField((int)DataFields.TIGHTENING_TYPE, 141, 1, true),
						// measuring Mode, id: 16, pos: 144
						new DataField((int)DataFields.MEASURING_MODE, 144, 1, true),
						// unit, id: 17, pos: 147
						new DataField((int)DataFields.UNIT, 147, 1, true)
					}
				}
			};
		}
	}
}
