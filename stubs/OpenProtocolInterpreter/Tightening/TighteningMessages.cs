// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Tightening: MID 0060-0063, TighteningErrorStatus and the torque unit.
// Written from the callers in GuideMaster and the public description of Open Protocol.
using System;
using System.Collections.Generic;
using System.Globalization;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.Tightening
{
    /// <summary>
    /// Unit of the torque values in MID 0061 (revision 3 on). The names carry "Lbf"/"Ft"/"In" so
    /// that their text tells the imperial units apart.
    /// </summary>
    public enum TorqueUnit
    {
        NotSent = 0,
        NewtonMeter = 1,
        LbfFt = 2,
        LbfIn = 3,
        Kpm = 4,
    }

    /// <summary>
    /// The 10-digit tightening error status of MID 0061 (revision 2 on): a bit field, bit 1 being
    /// the lowest. Bit 18 says the tightening was a rehit.
    /// </summary>
    public class TighteningErrorStatus
    {
        private const long REHIT_BIT = 1L << 17;

        /// <summary>The whole bit field.</summary>
        internal long Value { get; set; }

        public bool Rehit
        {
            get => (Value & REHIT_BIT) != 0;
            set => Value = value ? Value | REHIT_BIT : Value & ~REHIT_BIT;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0060 Last tightening result data subscribe; the revision says which MID 0061 revision is
    /// wanted. No data.
    /// </summary>
    public class Mid0060 : Mid
    {
        public const int MID = 60;

        public Mid0060() : this(1, 0) { }

        /// <param name="revision">Revision of MID 0061 wanted.</param>
        /// <param name="noAckFlag">1 = the controller shall not wait for MID 0062.</param>
        public Mid0060(int revision, int noAckFlag) : base(MID, revision)
        {
            HeaderData.NoAckFlag = noAckFlag == 1;
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0061 Last tightening result data. Revision 1 has its own layout of 23 fields; revision 2
    /// has 46 fields (adding strategy, the single statuses, the error status, rundown, current,
    /// self-tap and prevail values, 4-digit job id), revision 3 adds parameter set name, torque
    /// unit and result type. Torques are sent as hundredths, time stamps as yyyy-MM-dd:HH:mm:ss.
    /// </summary>
    public class Mid0061 : Mid
    {
        public const int MID = 61;
        private const int LAST_REVISION = 3;

        private readonly IValueConverter<decimal> _decimalConverter = new DecimalTrucatedConverter(2);
        private readonly IValueConverter<DateTime> _dateConverter = new DateConverter();

        // Field names (in order) and widths per layout.
        private static readonly (string name, int size)[] Revision1 =
        {
            ("CellId", 4), ("ChannelId", 2), ("ControllerName", 25), ("VinNumber", 25), ("JobId", 2),
            ("ParameterSetId", 3), ("BatchSize", 4), ("BatchCounter", 4), ("TighteningStatus", 1),
            ("TorqueStatus", 1), ("AngleStatus", 1), ("TorqueMinLimit", 6), ("TorqueMaxLimit", 6),
            ("TorqueFinalTarget", 6), ("Torque", 6), ("AngleMin", 5), ("AngleMax", 5), ("FinalAngleTarget", 5),
            ("Angle", 5), ("Timestamp", 19), ("LastChangeInParameterSet", 19), ("BatchStatus", 1), ("TighteningId", 10),
        };

        private static readonly (string name, int size)[] Revision2 =
        {
            ("CellId", 4), ("ChannelId", 2), ("ControllerName", 25), ("VinNumber", 25), ("JobId", 4),
            ("ParameterSetId", 3), ("Strategy", 2), ("StrategyOptions", 5), ("BatchSize", 4), ("BatchCounter", 4),
            ("TighteningStatus", 1), ("BatchStatus", 1), ("TorqueStatus", 1), ("AngleStatus", 1),
            ("RundownAngleStatus", 1), ("CurrentMonitoringStatus", 1), ("SelftapStatus", 1),
            ("PrevailTorqueMonitoringStatus", 1), ("PrevailTorqueCompensateStatus", 1), ("TighteningErrorStatus", 10),
            ("TorqueMinLimit", 6), ("TorqueMaxLimit", 6), ("TorqueFinalTarget", 6), ("Torque", 6),
            ("AngleMin", 5), ("AngleMax", 5), ("FinalAngleTarget", 5), ("Angle", 5),
            ("RundownAngleMin", 5), ("RundownAngleMax", 5), ("RundownAngle", 5),
            ("CurrentMonitoringMin", 3), ("CurrentMonitoringMax", 3), ("CurrentMonitoringValue", 3),
            ("SelftapMin", 6), ("SelftapMax", 6), ("SelftapTorque", 6),
            ("PrevailTorqueMonitoringMin", 6), ("PrevailTorqueMonitoringMax", 6), ("PrevailTorque", 6),
            ("TighteningId", 10), ("JobSequenceNumber", 5), ("SyncTighteningId", 5), ("ToolSerialNumber", 14),
            ("Timestamp", 19), ("LastChangeInParameterSet", 19),
        };

        private static readonly (string name, int size)[] Revision3 =
        {
            ("ParameterSetName", 25), ("TorqueValuesUnit", 1), ("ResultType", 2),
        };

        private static readonly HashSet<string> TextFields = new HashSet<string>
        {
            "ControllerName", "VinNumber", "Timestamp", "LastChangeInParameterSet", "ToolSerialNumber", "ParameterSetName",
        };

        public int ParameterSetId { get; set; }
        public int JobId { get; set; }
        public int BatchSize { get; set; }
        public int BatchCounter { get; set; }
        public bool TighteningStatus { get; set; }
        /// <summary>0 = NOK, 1 = OK, 2 = not used (revision 2 on also 3 = running).</summary>
        public int BatchStatus { get; set; }
        public decimal Torque { get; set; }
        public int Angle { get; set; }
        public DateTime Timestamp { get; set; }
        public TorqueUnit TorqueValuesUnit { get; set; }
        public TighteningErrorStatus TighteningErrorStatus { get; set; } = new TighteningErrorStatus();

        public Mid0061() : this(LAST_REVISION) { }
        private Mid0061(int revision) : base(MID, revision) { }

        private IEnumerable<(string name, int size)> Layout()
        {
            int revision = HeaderData.Revision;
            if (revision <= 1)
                return Revision1;
            var fields = new List<(string name, int size)>(Revision2);
            if (revision >= 3)
                fields.AddRange(Revision3);
            return fields;
        }

        public override string Pack()
        {
            var writer = new FieldWriter();
            int prefix = 1;
            foreach (var (name, size) in Layout())
            {
                string value = ValueOf(name);
                if (TextFields.Contains(name))
                    writer.Text(prefix++, value, size);
                else
                    writer.Number(prefix++, long.Parse(value, CultureInfo.InvariantCulture), size);
            }
            return BuildPackage(writer.ToString());
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            var reader = new FieldReader(package);
            foreach (var (name, size) in Layout())
                Take(name, reader.Text(true, size));
            return this;
        }

        private string ValueOf(string name)
        {
            switch (name)
            {
                case "JobId": return JobId.ToString(CultureInfo.InvariantCulture);
                case "ParameterSetId": return ParameterSetId.ToString(CultureInfo.InvariantCulture);
                case "BatchSize": return BatchSize.ToString(CultureInfo.InvariantCulture);
                case "BatchCounter": return BatchCounter.ToString(CultureInfo.InvariantCulture);
                case "TighteningStatus": return TighteningStatus ? "1" : "0";
                case "BatchStatus": return BatchStatus.ToString(CultureInfo.InvariantCulture);
                case "Torque": return _decimalConverter.Convert(Torque);
                case "Angle": return Angle.ToString(CultureInfo.InvariantCulture);
                case "Timestamp": return _dateConverter.Convert(Timestamp);
                case "TorqueValuesUnit": return ((int)TorqueValuesUnit).ToString(CultureInfo.InvariantCulture);
                case "TighteningErrorStatus": return TighteningErrorStatus.Value.ToString(CultureInfo.InvariantCulture);
                default: return TextFields.Contains(name) ? string.Empty : "0";
            }
        }

        private void Take(string name, string value)
        {
            switch (name)
            {
                case "JobId": JobId = FieldText.ToInt(value); break;
                case "ParameterSetId": ParameterSetId = FieldText.ToInt(value); break;
                case "BatchSize": BatchSize = FieldText.ToInt(value); break;
                case "BatchCounter": BatchCounter = FieldText.ToInt(value); break;
                case "TighteningStatus": TighteningStatus = value.Trim() == "1"; break;
                case "BatchStatus": BatchStatus = FieldText.ToInt(value); break;
                case "Torque": Torque = _decimalConverter.Convert(value); break;
                case "Angle": Angle = FieldText.ToInt(value); break;
                case "Timestamp": Timestamp = _dateConverter.Convert(value); break;
                case "TorqueValuesUnit": TorqueValuesUnit = (TorqueUnit)FieldText.ToInt(value); break;
                case "TighteningErrorStatus":
                    string s = value.Trim();
                    TighteningErrorStatus = new TighteningErrorStatus { Value = s.Length == 0 ? 0 : long.Parse(s, CultureInfo.InvariantCulture) };
                    break;
            }
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0062 Last tightening result data acknowledge. No data.
    /// </summary>
    public class Mid0062 : Mid
    {
        public const int MID = 62;

        public Mid0062() : base(MID, 1) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0063 Last tightening result data unsubscribe. No data.
    /// </summary>
    public class Mid0063 : Mid
    {
        public const int MID = 63;

        public Mid0063() : base(MID, 1) { }
    }
}
