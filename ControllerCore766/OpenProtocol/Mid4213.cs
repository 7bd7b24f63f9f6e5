using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: Power Mode Set                                    //
    //                                                           //
    // Description: This MID is used to set the controller       //
    // into power on/off mode. In power off mode, controller     //
    // display and tool connection (both wired and wireless)     //
    // are turned off (conserving power).                        //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to set the controller into power on/off
    /// mode. In power off mode, controller display and tool
    /// connection (both wired and wireless) are turned off
    /// (conserving power).
    /// </summary>
    public partial class Mid4213 : Mid
    {
        /// <summary>
        /// Only revision 1 is registered.
        /// </summary>
        const int LAST_REVISION = 1;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4213;

        /// <summary>
        /// The converters are created in the main constructor, which every other constructor
        /// reaches.
        /// </summary>
        readonly IValueConverter<int> _intConverter;
        readonly IValueConverter<bool> _boolConverter;

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4213() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        /// <remarks><para>The implemented revisions are:</para><para>- 1</para></remarks>
        Mid4213(int revision) : this(PowerMode.On, 0, true, revision) { }

        /// <param name="mode">Power mode value to set the controller.</param>
        /// <param name="time">Number of minutes that the controller
        /// takes to go to power off mode.</param>
        /// <param name="connect">Only in WiFi, indicates if the tool
        /// should connect with the access point or not.</param>
        /// <param name="revision">Custom revision to use in the MID.</param>
        public Mid4213(PowerMode mode, int time, bool connect, int revision = LAST_REVISION) : base(MID, revision)
        {
            // The converters are assigned before Mode, Time and Connect are set below, which may
            // use them.
            _intConverter = new Int32Converter();
            _boolConverter = new BoolConverter();

            Mode = mode;
            // Time is written as two digits, zero padded on the left, so 5 minutes is sent as
            // "05". Values above 99 do not fit the field.
            Time = time;
            Connect = connect;
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // Mode is one character at 20, time covers 23..24, and the connect flag is at 27.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1, new List<DataField>()
                    {
                        new DataField((int)DataFields.MODE, 20, 1, true),
                        new DataField((int)DataFields.TIME, 23, 2, '0',  DataField.PaddingOrientations.RightAligned, true),
                        new DataField((int)DataFields.CONNECT, 27, 1, true)
                    }
                }
            };
        }

        /// <summary>
        /// Revision 1 datafields enumeration.
        /// </summary>
        public enum DataFields
        {
            /// <summary>
            /// Members are cast to int as field keys, so their order is tied to RegisterDatafields.
            /// </summary>
            MODE,
            TIME,
            CONNECT,
        }

        /// <summary>
        /// Enumeration of the different available power mode options.
        /// </summary>
        public enum PowerMode
        {
            /// <summary>
            /// The mode field is a single character. Reordering these members changes the numeric
            /// value of each mode.
            /// </summary>
            Off,
            On,
            Nop,
            OffOnInternal,
            OffOnCustom
        }
    }
}
