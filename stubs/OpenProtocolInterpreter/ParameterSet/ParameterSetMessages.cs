// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.ParameterSet: MID 0010-0013 and 0018.
// Written from the callers in ControllerCore766 and GuideMaster and the public
// description of Open Protocol.
using System.Collections.Generic;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.ParameterSet
{
    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0010 Parameter set ID upload request. No data.
    /// </summary>
    public class Mid0010 : Mid
    {
        /// <summary>
        /// Nothing else is listed here, whereas the library implements many more standard messages
        /// than these.
        /// </summary>
        public const int MID = 10;

        public Mid0010() : base(MID, 1) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0011 Parameter set ID upload reply: number of parameter sets (3 digits), then each id
    /// (3 digits; from revision 2 followed by the 19-character time of its last change), no prefixes.
    /// </summary>
    public class Mid0011 : Mid
    {
        public const int MID = 11;

        public int TotalParameterSets { get; set; }
        public List<int> ParameterSets { get; set; } = new List<int>();

        public Mid0011() : base(MID, 1) { }

        public override string Pack()
        {
            var writer = new FieldWriter().Number(0, TotalParameterSets, 3);
            foreach (int id in ParameterSets)
            {
                writer.Number(0, id, 3);
                // In revision 2 this stub writes 19 blanks per entry where Open Protocol carries
                // the time of the set's last change.
                if (HeaderData.Revision >= 2)
                    writer.Text(0, string.Empty, 19);
            }
            return BuildPackage(writer.ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            var reader = new FieldReader(package);
            TotalParameterSets = reader.Number(false, 3);
            ParameterSets = new List<int>();
            for (int i = 0; i < TotalParameterSets && !reader.AtEnd; i++)
            {
                ParameterSets.Add(reader.Number(false, 3));
                // The 19-character change time of each revision-2 entry is read past and dropped;
                // only the ids are kept.
                if (HeaderData.Revision >= 2)
                    reader.Text(false, 19);
            }
            return this;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0012 Parameter set data upload request: the parameter set id, 3 characters without
    /// prefix (negative ids such as -10 go as they are). The revision says which MID 0013 revision
    /// is wanted.
    /// </summary>
    public class Mid0012 : Mid
    {
        public const int MID = 12;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();

        public enum DataFields
        {
            PARAMETER_SET_ID,
        }

        public Mid0012() : this(0, 1) { }

        public Mid0012(int parameterSetId, int revision) : base(MID, revision)
        {
            ParameterSetId = parameterSetId;
        }

        private int ParameterSetId
        {
            get => GetField(1, (int)DataFields.PARAMETER_SET_ID).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.PARAMETER_SET_ID).SetValue(_intConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.PARAMETER_SET_ID, 20, 3, '0', DataField.PaddingOrientations.LeftPadded, false),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0013 Parameter set data upload reply. Revision 1: id, name, rotation direction, batch
    /// size, torque min/max/final target, angle min/max/final target; revision 2 adds first target
    /// and start final angle. Torques are sent as hundredths.
    /// </summary>
    public class Mid0013 : Mid
    {
        public const int MID = 13;
        private const int LAST_REVISION = 2;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();
        private readonly IValueConverter<decimal> _decimalConverter = new DecimalTrucatedConverter(2);

        public enum DataFields
        {
            PARAMETER_SET_ID,
            PARAMETER_SET_NAME,
            ROTATION_DIRECTION,
            BATCH_SIZE,
            MIN_TORQUE,
            MAX_TORQUE,
            TORQUE_FINAL_TARGET,
            MIN_ANGLE,
            MAX_ANGLE,
            ANGLE_FINAL_TARGET,
            FIRST_TARGET,
            START_FINAL_ANGLE,
        }

        public Mid0013() : this(LAST_REVISION) { }
        private Mid0013(int revision) : base(MID, revision) { }

        public string ParameterSetName
        {
            get => GetField(1, (int)DataFields.PARAMETER_SET_NAME).Value;
            set => GetField(1, (int)DataFields.PARAMETER_SET_NAME).SetValue(value);
        }

        public int BatchSize
        {
            get => GetField(1, (int)DataFields.BATCH_SIZE).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.BATCH_SIZE).SetValue(_intConverter, value);
        }

        public decimal MinTorque
        {
            get => GetField(1, (int)DataFields.MIN_TORQUE).GetValue(_decimalConverter);
            set => GetField(1, (int)DataFields.MIN_TORQUE).SetValue(_decimalConverter, value);
        }

        public decimal MaxTorque
        {
            get => GetField(1, (int)DataFields.MAX_TORQUE).GetValue(_decimalConverter);
            set => GetField(1, (int)DataFields.MAX_TORQUE).SetValue(_decimalConverter, value);
        }

        public decimal TorqueFinalTarget
        {
            get => GetField(1, (int)DataFields.TORQUE_FINAL_TARGET).GetValue(_decimalConverter);
            set => GetField(1, (int)DataFields.TORQUE_FINAL_TARGET).SetValue(_decimalConverter, value);
        }

        public int MinAngle
        {
            get => GetField(1, (int)DataFields.MIN_ANGLE).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.MIN_ANGLE).SetValue(_intConverter, value);
        }

        public int MaxAngle
        {
            get => GetField(1, (int)DataFields.MAX_ANGLE).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.MAX_ANGLE).SetValue(_intConverter, value);
        }

        public int AngleFinalTarget
        {
            get => GetField(1, (int)DataFields.ANGLE_FINAL_TARGET).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.ANGLE_FINAL_TARGET).SetValue(_intConverter, value);
        }

        public decimal FirstTarget
        {
            get => GetField(2, (int)DataFields.FIRST_TARGET).GetValue(_decimalConverter);
            set => GetField(2, (int)DataFields.FIRST_TARGET).SetValue(_decimalConverter, value);
        }

        public decimal StartFinalAngle
        {
            get => GetField(2, (int)DataFields.START_FINAL_ANGLE).GetValue(_decimalConverter);
            set => GetField(2, (int)DataFields.START_FINAL_ANGLE).SetValue(_decimalConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.PARAMETER_SET_ID, 20, 3, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.PARAMETER_SET_NAME, 25, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.ROTATION_DIRECTION, 52, 1, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.BATCH_SIZE, 55, 2, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.MIN_TORQUE, 59, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.MAX_TORQUE, 67, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.TORQUE_FINAL_TARGET, 75, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.MIN_ANGLE, 83, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.MAX_ANGLE, 90, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.ANGLE_FINAL_TARGET, 97, 5, '0', DataField.PaddingOrientations.LeftPadded, true),
                    }
                },
                {
                    2, new List<DataField>()
                    {
                        new DataField((int)DataFields.FIRST_TARGET, 104, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.START_FINAL_ANGLE, 112, 6, '0', DataField.PaddingOrientations.LeftPadded, true),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0018 Select parameter set: the parameter set id, 3 digits without prefix.
    /// </summary>
    public class Mid0018 : Mid
    {
        public const int MID = 18;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();

        public enum DataFields
        {
            PARAMETER_SET_ID,
        }

        public Mid0018() : base(MID, 1) { }

        public Mid0018(int parameterSetId) : this()
        {
            ParameterSetId = parameterSetId;
        }

        public int ParameterSetId
        {
            get => GetField(1, (int)DataFields.PARAMETER_SET_ID).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.PARAMETER_SET_ID).SetValue(_intConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.PARAMETER_SET_ID, 20, 3, '0', DataField.PaddingOrientations.LeftPadded, false),
                    }
                },
            };
        }
    }
}
