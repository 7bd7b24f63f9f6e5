using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: Tool Settup Upload                                //
    //                                                           //
    // Description: This MID is used to upload the settings      //
    // made with tool.                                           //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to upload the settings made with tool.
    /// </summary>
    public class Mid4207 : Mid
    {
        /// <summary>
        /// The parameterless constructor builds revision 2, which adds the old-tightening-results
        /// field after the revision 1 fields.
        /// </summary>
        const int LAST_REVISION = 2;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4207;

        /// <summary>
        /// The converters are created once per instance in the constructor and are readonly
        /// afterwards.
        /// </summary>
        readonly IValueConverter<int> _intConverter;
        readonly IValueConverter<bool> _boolConverter;

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4207() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        public Mid4207(int revision) : base(MID, revision)
        {
            // The converters are assigned here because the parameterless constructor chains into
            // this one, so every instance gets them.
            _intConverter = new Int32Converter();
            _boolConverter = new BoolConverter();
        }

        /// <summary>
        /// Gets or sets whether a tightening is retightened automatically.
        /// </summary>
        public bool AutoRetighten
        {
            get => GetField(1, (int)DataFields.AUTO_RETIGHTEN).GetValue(_boolConverter);
            set => GetField(1, (int)DataFields.AUTO_RETIGHTEN).SetValue(_boolConverter, value);
        }

        /// <summary>
        /// Gets or sets whether an additional OK is added.
        /// </summary>
        public bool AddOkay
        {
            get => GetField(1, (int)DataFields.ADD_OKAY).GetValue(_boolConverter);
            set => GetField(1, (int)DataFields.ADD_OKAY).SetValue(_boolConverter, value);
        }

        /// <summary>
        /// Gets or sets whether batch size 0 means endless.
        /// </summary>
        public bool BatchSize0Endless
        {
            get => GetField(1, (int)DataFields.BATCHSIZE0_ENDLESS).GetValue(_boolConverter);
            set => GetField(1, (int)DataFields.BATCHSIZE0_ENDLESS).SetValue(_boolConverter, value);
        }

        /// <summary>
        /// Gets or sets the number of retries.
        /// </summary>
        public int Retries
        {
            get => GetField(1, (int)DataFields.RETRIES).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.RETRIES).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the timeout in milliseconds.
        /// </summary>
        public int Timeout
        {
            get => GetField(1, (int)DataFields.TIMEOUT).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.TIMEOUT).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the watchdog level (0 = off).
        /// </summary>
        public int Watchdog
        {
            get => GetField(1, (int)DataFields.WATCHDOG).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.WATCHDOG).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the default unit.
        /// </summary>
        public int Unit
        {
            get => GetField(1, (int)DataFields.UNIT).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.UNIT).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the number of old tightening results (revision 2).
        /// </summary>
        public int OldTighteningResults
        {
            get => GetField(2, (int)DataFields.OLD_TIGHTENIG_RESULTS).GetValue(_intConverter);
            set => GetField(2, (int)DataFields.OLD_TIGHTENIG_RESULTS).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // Each field starts two characters after the previous field ends, and the first starts
            // at 20, after the fixed header. Example: RETRIES covers 29..30, so TIMEOUT starts at
            // 33. Revision 2 lists only its added field, which follows the revision 1 layout.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.AUTO_RETIGHTEN, 20, 1, true),
                        new DataField((int)DataFields.ADD_OKAY, 23, 1, true),
                        new DataField((int)DataFields.BATCHSIZE0_ENDLESS, 26, 1, true),
                        new DataField((int)DataFields.RETRIES, 29, 2, '0', DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.TIMEOUT, 33, 4, '0', DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.WATCHDOG, 39, 1, true),
                        new DataField((int)DataFields.UNIT, 42, 1, true),
                        new DataField((int)DataFields.KEEPALIVE_REQUIRED, 45, 1, true),
                        new DataField((int)DataFields.DEBUG_LEVEL, 48, 1, true),
                    }
                },
                {
                    2, new List<DataField>()
                    {
                        new DataField((int)DataFields.OLD_TIGHTENIG_RESULTS, 51, 4, true)
                    }
                }
            };
        }

        /// <summary>
        /// Datafields enumeration.
        /// </summary>
        public enum DataFields
        {
            /// <summary>
            /// Members are cast to int to serve as field keys in RegisterDatafields, so renaming or
            /// reordering them changes which key each field is registered under.
            /// </summary>
            AUTO_RETIGHTEN,
            ADD_OKAY,
            BATCHSIZE0_ENDLESS,
            RETRIES,
            TIMEOUT,
            WATCHDOG,
            UNIT,
            KEEPALIVE_REQUIRED,
            DEBUG_LEVEL,
            /// <summary>
            /// The member name is used as written in RegisterDatafields, so it must be renamed in
            /// both places together.
            /// </summary>
            OLD_TIGHTENIG_RESULTS
        }
    }
}
