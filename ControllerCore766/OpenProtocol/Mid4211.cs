using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: Product Info                                      //
    //                                                           //
    // Description: With this MID the contents of a product      //
    // information file can be submitted.                        //
    //-----------------------------------------------------------//

    /// <summary>
    /// With this MID the contents of a product information
    /// file can be submitted.
    /// </summary>
    public class Mid4211 : Mid
    {
        /// <summary>
        /// The parameterless constructor builds revision 2, which adds the XML licence flag after
        /// the revision 1 fields.
        /// </summary>
        const int LAST_REVISION = 2;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4211;

        /// <summary>
        /// The three converters cover the integer, boolean and date fields of this message. They
        /// are created once in the constructor.
        /// </summary>
        readonly IValueConverter<int> _intConverter;
        readonly IValueConverter<bool> _boolConverter;
        readonly IValueConverter<DateTime> _datetimeConverter;

        /// <summary>
        /// Gets or sets an addition statu textline with info 
        /// about the current mode.
        /// </summary>
        public string StatusText
        {
            // The status text is registered under revision 1, so it is present in both revisions.
            get => GetField(1, (int)DataFields.STATUS_TEXT).Value;
            set => GetField(1, (int)DataFields.STATUS_TEXT).SetValue(value);
        }

        /// <summary>
        /// Gets or sets the licence info status.
        /// </summary>
        public int InfoStatus
        {
            get => GetField(1, (int)DataFields.INFO_STATUS).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.INFO_STATUS).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the licence warn level.
        /// </summary>
        public int WarnLevel
        {
            get => GetField(1, (int)DataFields.WARN_LEVEL).GetValue(_intConverter);
            set => GetField(1, (int)DataFields.WARN_LEVEL).SetValue(_intConverter, value);
        }

        /// <summary>
        /// Gets or sets the expiry date of the licence.
        /// </summary>
        public DateTime ExpireDate
        {
            get => GetField(1, (int)DataFields.EXPIRE_DATE).GetValue(_datetimeConverter);
            set => GetField(1, (int)DataFields.EXPIRE_DATE).SetValue(_datetimeConverter, value);
        }

        /// <summary>
        /// Gets or sets whether an XML licence is valid (revision 2).
        /// </summary>
        public bool XmlLicenseValid
        {
            get => GetField(2, (int)DataFields.XMLLICENSE_VALID).GetValue(_boolConverter);
            set => GetField(2, (int)DataFields.XMLLICENSE_VALID).SetValue(_boolConverter, value);
        }

        /// <summary>
        /// Creates a new instance of Mid with the last
        /// revision number.
        /// </summary>
        public Mid4211() : this(LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid with a custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        public Mid4211(int revision) : base(MID, revision)
        {
            // Assigned in the revision constructor so that the parameterless constructor also gets
            // them through chaining.
            _intConverter = new Int32Converter();
            _boolConverter = new BoolConverter();
            _datetimeConverter = new DateConverter();
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // The first three flags are one character each, at positions 20, 23 and 26. The status
            // text starts at 29 and runs to 68, the expiry date covers 71..89, and the revision 2
            // flag is at 92.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.INFO_STATUS, 20, 1, true),
                        new DataField((int)DataFields.WARN_LEVEL, 23, 1, true),
                        new DataField((int)DataFields.LICENSE_VALID, 26, 1, true),                        
                        new DataField((int)DataFields.STATUS_TEXT, 29, 40, ' ', DataField.PaddingOrientations.LeftAligned, true),
                        new DataField((int)DataFields.EXPIRE_DATE, 71, 19, true),
                    }
                },
                {
                    2, new List<DataField>()
                    {
                        new DataField((int)DataFields.XMLLICENSE_VALID, 92, 1, true)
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
            /// Members are cast to int as field keys, so their order is tied to RegisterDatafields.
            /// </summary>
            INFO_STATUS,
            WARN_LEVEL,
            LICENSE_VALID,
            STATUS_TEXT,
            EXPIRE_DATE,
            XMLLICENSE_VALID,
        }
    }
}
