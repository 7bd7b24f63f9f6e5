// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Time: MID 0080-0082.
// Written from the callers in GuideMaster and the public description of Open Protocol.
using System;
using System.Collections.Generic;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.Time
{
    /// <summary>
    /// MID 0080 Read time upload request. No data.
    /// </summary>
    public class Mid0080 : Mid
    {
        public const int MID = 80;

        public Mid0080() : base(MID, 1) { }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0081 Read time upload reply: the controller time, 19 characters yyyy-MM-dd:HH:mm:ss,
    /// without prefix.
    /// </summary>
    public class Mid0081 : Mid
    {
        public const int MID = 81;

        private readonly IValueConverter<DateTime> _dateConverter = new DateConverter();

        public enum DataFields
        {
            TIME,
        }

        public Mid0081() : base(MID, 1) { }

        public DateTime Time
        {
            get => GetField(1, (int)DataFields.TIME).GetValue(_dateConverter);
            set => GetField(1, (int)DataFields.TIME).SetValue(_dateConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.TIME, 20, 19, false),
                    }
                },
            };
        }
    }

    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// MID 0082 Set time in the controller: 19 characters yyyy-MM-dd:HH:mm:ss, without prefix.
    /// </summary>
    public class Mid0082 : Mid
    {
        public const int MID = 82;

        private readonly IValueConverter<DateTime> _dateConverter = new DateConverter();

        public enum DataFields
        {
            TIME,
        }

        public Mid0082() : base(MID, 1) { }

        public Mid0082(DateTime time) : this()
        {
            Time = time;
        }

        public DateTime Time
        {
            get => GetField(1, (int)DataFields.TIME).GetValue(_dateConverter);
            set => GetField(1, (int)DataFields.TIME).SetValue(_dateConverter, value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.TIME, 20, 19, false),
                    }
                },
            };
        }
    }
}
