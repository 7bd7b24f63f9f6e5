using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //     MID: Tool Settup Set                                  //
    //                                                           //
    // Description: This MID is used to set settings.            //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to set settings.
    /// </summary>
    public partial class Mid4208 : Mid
    {
        /// <summary>
        /// Only revision 1 is registered, so this is the only revision with a defined field layout.
        /// </summary>
        const int LAST_REVISION = 1;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4208;

        readonly IValueConverter<int> _intConverter;
        readonly IValueConverter<bool> _boolConverter;

        /// <summary>
        /// Gets or sets the string value to be sent.
        /// </summary>
        public string StringArg
        {
            // The field is looked up under revision 1, the only revision this message registers.
            get => GetField(1, (int)DataFields.STRING_ARG).Value;
            set => GetField(1, (int)DataFields.STRING_ARG).SetValue(value);
        }

        /// <summary>
        /// Enumeration of the available settings entries.
        /// </summary>
        public enum SettingsEntry
        {
            /// <summary>
            /// Members follow the same order as the option fields of Mid4207.DataFields, so the two
            /// enums line up entry for entry.
            /// </summary>
            AutoRetighten,
            AddOkay,
            BatchSize0Endless,
            Retries,
            Timeout,
            Watchdog,
            Unit,
            KeepAliveRequired,
            DebugLevel,
            OldTighteningResults,
            /// <summary>
            /// Names used by GuideMaster for the same entries.
            /// </summary>
            AddOk = AddOkay,
            WatchDog = Watchdog,
            OldTighteningsCount = OldTighteningResults,
            ErrorRetries = Retries,
            TimeoutResult = Timeout
        }

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4208() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        public Mid4208(int revision) : base(MID, revision)
        {
            // Converters are assigned before the argument properties are set below, which may use
            // them.
            _intConverter = new Int32Converter();
            _boolConverter = new BoolConverter();

            // The defaults give every field a value, so a new message can be serialized with all
            // fields filled even when the caller sets only the entry.
            BoolArg = false;
            IntArg = 0;
            // An empty string still fills the full 100-character field with padding when the
            // message is written.
            StringArg = "";
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // The integer argument is ten digits, zero padded on the left, and ends at 35; the
            // string argument starts at 38 and covers 100 characters, up to position 137.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.ENTRY, 20, 1, true),
                        new DataField((int)DataFields.BOOL_ARG, 23, 1, true),
                        new DataField((int)DataFields.INT_ARG, 26, 10, '0', DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.STRING_ARG, 38, 100, true),
                    }
                },
            };
        }

        /// <summary>
        /// Revision 1 datafields enumeration.
        /// </summary>
        public enum DataFields
        {
            /// <summary>
            /// Members are cast to int as field keys, so their order must match their use in
            /// RegisterDatafields.
            /// </summary>
            ENTRY,
            BOOL_ARG,
            INT_ARG,
            STRING_ARG,
        }
    }
}
