// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Communication: MID 0001-0006 and the Error enum.
// Written from the callers in GuideMaster and the public description of Open Protocol.
using System.Collections.Generic;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.Communication
{
    /// <summary>
    /// Error codes of MID 0004 (2 digits).
    /// </summary>
    public enum Error
    {
        NoError = 0,
        InvalidData = 1,
        ParameterSetIdNotPresent = 2,
        ClientAlreadyConnected = 96,
        MidRevisionUnsupported = 97,
        ControllerInternalRequestTimeout = 98,
        UnknownMid = 99,
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0001 Communication start; the revision says which MID 0002 revision is wanted. No data.
    /// </summary>
    public class Mid0001 : Mid
    {
        public const int MID = 1;

        public Mid0001() : this(1) { }
        public Mid0001(int revision) : base(MID, revision) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0002 Communication start acknowledge. Fields per revision: 1 cell id, channel id,
    /// controller name; 2 supplier code; 3 protocol, controller and tool software versions;
    /// 4 RBU type, controller serial number; 5 system type, system subtype; 6 sequence number and
    /// linking support.
    /// </summary>
    public class Mid0002 : Mid
    {
        public const int MID = 2;
        private const int LAST_REVISION = 6;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();

        public enum DataFields
        {
            CELL_ID,
            CHANNEL_ID,
            CONTROLLER_NAME,
            SUPPLIER_CODE,
            OPEN_PROTOCOL_VERSION,
            CONTROLLER_SOFTWARE_VERSION,
            TOOL_SOFTWARE_VERSION,
            RBU_TYPE,
            CONTROLLER_SERIAL_NUMBER,
            SYSTEM_TYPE,
            SYSTEM_SUBTYPE,
            SEQUENCE_NUMBER_SUPPORT,
            LINKING_HANDLING_SUPPORT,
        }

        public Mid0002() : this(LAST_REVISION) { }
        private Mid0002(int revision) : base(MID, revision) { }

        public string ControllerName
        {
            get => GetField(1, (int)DataFields.CONTROLLER_NAME).Value;
            set => GetField(1, (int)DataFields.CONTROLLER_NAME).SetValue(value);
        }

        public string ControllerSoftwareVersion
        {
            get => GetField(3, (int)DataFields.CONTROLLER_SOFTWARE_VERSION).Value;
            set => GetField(3, (int)DataFields.CONTROLLER_SOFTWARE_VERSION).SetValue(value);
        }

        public string RBUType
        {
            get => GetField(4, (int)DataFields.RBU_TYPE).Value;
            set => GetField(4, (int)DataFields.RBU_TYPE).SetValue(value);
        }

        public string ControllerSerialNumber
        {
            get => GetField(4, (int)DataFields.CONTROLLER_SERIAL_NUMBER).Value;
            set => GetField(4, (int)DataFields.CONTROLLER_SERIAL_NUMBER).SetValue(value);
        }

        /// <summary>System type, 3 digits.</summary>
        public int SystemType
        {
            get => GetField(5, (int)DataFields.SYSTEM_TYPE).GetValue(_intConverter);
            set => GetField(5, (int)DataFields.SYSTEM_TYPE).SetValue(_intConverter, value);
        }

        /// <summary>System subtype, 3 digits.</summary>
        public int SystemSubType
        {
            get => GetField(5, (int)DataFields.SYSTEM_SUBTYPE).GetValue(_intConverter);
            set => GetField(5, (int)DataFields.SYSTEM_SUBTYPE).SetValue(_intConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.CELL_ID, 20, 4, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.CHANNEL_ID, 26, 2, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.CONTROLLER_NAME, 30, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                    }
                },
                {
                    2, new List<DataField>()
                    {
                        new DataField((int)DataFields.SUPPLIER_CODE, 57, 3, ' ', DataField.PaddingOrientations.RightPadded, true),
                    }
                },
                {
                    3, new List<DataField>()
                    {
                        new DataField((int)DataFields.OPEN_PROTOCOL_VERSION, 62, 19, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.CONTROLLER_SOFTWARE_VERSION, 83, 19, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.TOOL_SOFTWARE_VERSION, 104, 19, ' ', DataField.PaddingOrientations.RightPadded, true),
                    }
                },
                {
                    4, new List<DataField>()
                    {
                        new DataField((int)DataFields.RBU_TYPE, 125, 24, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.CONTROLLER_SERIAL_NUMBER, 151, 10, ' ', DataField.PaddingOrientations.RightPadded, true),
                    }
                },
                {
                    5, new List<DataField>()
                    {
                        new DataField((int)DataFields.SYSTEM_TYPE, 163, 3, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.SYSTEM_SUBTYPE, 168, 3, '0', DataField.PaddingOrientations.LeftPadded, true),
                    }
                },
                {
                    6, new List<DataField>()
                    {
                        new DataField((int)DataFields.SEQUENCE_NUMBER_SUPPORT, 173, 1, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.LINKING_HANDLING_SUPPORT, 176, 1, '0', DataField.PaddingOrientations.LeftPadded, true),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0003 Communication stop. No data.
    /// </summary>
    public class Mid0003 : Mid
    {
        public const int MID = 3;

        public Mid0003() : base(MID, 1) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0004 Command error: the MID that failed (4 digits) and the error code (2 digits),
    /// without prefixes.
    /// </summary>
    public class Mid0004 : Mid
    {
        public const int MID = 4;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();

        public enum DataFields
        {
            FAILED_MID,
            ERROR_CODE,
        }

        public Mid0004() : base(MID, 1) { }

        public Error ErrorCode
        {
            get => (Error)GetField(1, (int)DataFields.ERROR_CODE).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.ERROR_CODE).SetValue(_intConverter, (int)value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.FAILED_MID, 20, 4, '0', DataField.PaddingOrientations.LeftPadded, false),
                        new DataField((int)DataFields.ERROR_CODE, 24, 2, '0', DataField.PaddingOrientations.LeftPadded, false),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0005 Command accepted: the accepted MID (4 digits), without prefix.
    /// </summary>
    public class Mid0005 : Mid
    {
        public const int MID = 5;

        public enum DataFields
        {
            MID_ACCEPTED,
        }

        public Mid0005() : base(MID, 1) { }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.MID_ACCEPTED, 20, 4, '0', DataField.PaddingOrientations.LeftPadded, false),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0006 Application data message request: requested MID (4), wanted revision (3), extra
    /// data length (2) and the extra data, without prefixes.
    /// </summary>
    public class Mid0006 : Mid
    {
        public const int MID = 6;

        private string RequestedMid { get; set; } = string.Empty;
        private int WantedRevision { get; set; }
        private string ExtraData { get; set; } = string.Empty;

        public Mid0006() : base(MID, 1) { }

        public Mid0006(string requestedMid, int wantedRevision, string extraData) : this()
        {
            RequestedMid = requestedMid;
            WantedRevision = wantedRevision;
            ExtraData = extraData ?? string.Empty;
        }

        public override string Pack()
        {
            return BuildPackage(new FieldWriter()
                .Number(0, FieldText.ToInt(RequestedMid), 4)
                .Number(0, WantedRevision, 3)
                .Number(0, ExtraData.Length, 2)
                .Raw(ExtraData)
                .ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            var reader = new FieldReader(package);
            RequestedMid = reader.Text(false, 4);
            WantedRevision = reader.Number(false, 3);
            int length = reader.Number(false, 2);
            ExtraData = reader.Text(false, length);
            return this;
        }
    }
}
