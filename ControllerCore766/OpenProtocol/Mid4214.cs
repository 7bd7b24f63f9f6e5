using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: Shutdown Timer Set                                //
    //                                                           //
    // Description: This MID is used to set the auto shutdown    //
    // time or to retrieve the current setting.                  //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to set the auto shutdown time or to
    /// retrieve the current setting.
    /// </summary>
    public partial class Mid4214 : Mid
    {
        /// <summary>
        /// Only revision 1 is registered.
        /// </summary>
        const int LAST_REVISION = 1;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4214;

        /// <summary>
        /// The converter is created per instance and is readonly afterwards.
        /// </summary>
        readonly IValueConverter<int> _intConverter;
        /// <summary>
        /// Gets a string containing the time in format HH:MM
        /// (or empty if the shutdown is off) for output.
        /// </summary>
        public string TimeString => Action == ActionType.Off ? "" : $"{Hour:D2}:{Minute:D2}";

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4214() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        /// <remarks><para>The implemented revisions are:</para><para>- 1</para></remarks>
        public Mid4214(int revision) : base(MID, revision)
        {
            // The converter is assigned before the fields are set below, which may use it.
            _intConverter = new Int32Converter();

            // By default the timer is off with the time at 00:00, so every field holds a value.
            Action = ActionType.Off;
            Hour = 0;
            Minute = 0;
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // The action is four digits, zero padded on the left, covering 20..23. Hour covers
            // 26..27 and minute covers 30..31.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.ACTION, 20, 4, '0', DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.HOUR, 26, 2, '0', DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.MINUTE, 30, 2, '0', DataField.PaddingOrientations.RightAligned, true)
                    }
                }
            };
        }

        /// <summary>
        /// Enumeration of the different available action options.
        /// </summary>
        public enum ActionType
        {
            /// <summary>
            /// The action field carries the member's numeric value, so reordering these members
            /// changes what is sent.
            /// </summary>
            Off,
            SetTime,
            GetTime
        }

        /// <summary>
        /// Revision 1 datafields enumeration.
        /// </summary>
        public enum DataFields
        {
            /// <summary>
            /// Members are cast to int as field keys, so their order is tied to RegisterDatafields.
            /// </summary>
            ACTION,
            HOUR,
            MINUTE,
        }
    }
}
