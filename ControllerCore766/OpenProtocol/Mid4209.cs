using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: Tightening ID Reset                               //
    //                                                           //
    // Description: This MID resets the tightening ID to a       //
    // provided value.                                           //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID resets the tightening ID to a provided value.
    /// </summary>
    public class Mid4209 : Mid
    {
        /// <summary>
        /// Only revision 1 is registered.
        /// </summary>
        const int LAST_REVISION = 1;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4209;

        /// <summary>
        /// The converter is created per instance and is readonly afterwards.
        /// </summary>
        readonly IValueConverter<int> _intConverter;

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4209() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        public Mid4209(int revision) : base(MID, revision)
        {
            // Assigned here so that both constructors initialise it through the chain.
            _intConverter = new Int32Converter();
        }

        /// <summary>
        /// Gets or sets the id of the job to be deleted.
        /// </summary>
        public int JobId
        {
            get => GetField(1, (int)DataFields.JOB_ID).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.JOB_ID).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // Four characters at position 20, declared without padding characters. A value shorter
            // than four characters is therefore left to the library's default padding.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.JOB_ID, 20, 4, true),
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
            /// This is the only field, and it is used as the key for the value at position 20.
            /// </summary>
            JOB_ID
        }
    }
}
