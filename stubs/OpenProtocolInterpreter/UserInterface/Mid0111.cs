// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.UserInterface: MID 0111.
// Written from the callers in GuideMaster and the public description of Open Protocol.
using System.Collections.Generic;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter.UserInterface
{
    /// <summary>
    /// MID 0111 Display user text on graph. Prefixed fields: 01 text duration (4 digits),
    /// 02 removal condition (1), 03-06 four lines of 25 characters.
    /// </summary>
    public class Mid0111 : Mid
    {
        public const int MID = 111;

        private readonly IValueConverter<int> _intConverter = new Int32Converter();

        public enum DataFields
        {
            TEXT_DURATION,
            REMOVAL_CONDITION,
            LINE_1,
            LINE_2,
            LINE_3,
            LINE_4,
        }

        public Mid0111() : base(MID, 1) { }

        public Mid0111(int textDuration, RemovalCondition removalCondition, string line1, string line2, string line3, string line4) : this()
        {
            TextDuration = textDuration;
            RemovalCondition = removalCondition;
            Line1 = line1;
            Line2 = line2;
            Line3 = line3;
            Line4 = line4;
        }

        private int TextDuration
        {
            get => GetField(1, (int)DataFields.TEXT_DURATION).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.TEXT_DURATION).SetValue(_intConverter, value);
        }

        private RemovalCondition RemovalCondition
        {
            get => (RemovalCondition)GetField(1, (int)DataFields.REMOVAL_CONDITION).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.REMOVAL_CONDITION).SetValue(_intConverter, (int)value);
        }

        private string Line1
        {
            get => GetField(1, (int)DataFields.LINE_1).Value;
            set => GetField(1, (int)DataFields.LINE_1).SetValue(value);
        }

        private string Line2
        {
            get => GetField(1, (int)DataFields.LINE_2).Value;
            set => GetField(1, (int)DataFields.LINE_2).SetValue(value);
        }

        private string Line3
        {
            get => GetField(1, (int)DataFields.LINE_3).Value;
            set => GetField(1, (int)DataFields.LINE_3).SetValue(value);
        }

        private string Line4
        {
            get => GetField(1, (int)DataFields.LINE_4).Value;
            set => GetField(1, (int)DataFields.LINE_4).SetValue(value);
        }

        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.TEXT_DURATION, 20, 4, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.REMOVAL_CONDITION, 26, 1, '0', DataField.PaddingOrientations.LeftPadded, true),
                        new DataField((int)DataFields.LINE_1, 29, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.LINE_2, 56, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.LINE_3, 83, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                        new DataField((int)DataFields.LINE_4, 110, 25, ' ', DataField.PaddingOrientations.RightPadded, true),
                    }
                },
            };
        }
    }
}
