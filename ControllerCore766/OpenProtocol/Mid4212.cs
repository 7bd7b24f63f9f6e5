using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Collections.Generic;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //    MID: IP Settings                                       //
    //                                                           //
    // Description: This MID is used to upload the Ints IP      //
    // address.                                                  //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to upload the Ints IP address.
    /// </summary>
    public partial class Mid4212 : Mid
    {
        /// <summary>
        /// The parameterless constructor builds revision 2, which carries the subnet mask, gateway
        /// and DNS server fields.
        /// </summary>
        const int LAST_REVISION = 2;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4212;

        /// <summary>
        /// This converter serves the fixed-IP flag.
        /// </summary>
        readonly IValueConverter<bool> _boolConverter;
        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        public string IPAddress
        {
            // The address is stored under revision 1, so it is available in every revision.
            get => GetField(1, (int)DataFields.IP_ADDRESS).Value;
            set => GetField(1, (int)DataFields.IP_ADDRESS).SetValue(value);
        }

        /// <summary>
        /// Gets or sets Subnet mask.
        /// </summary>
        public string SubnetMask
        {
            // These three settings are registered under revision 2 and are fetched with that
            // revision key.
            get => GetField(2, (int)DataFields.SUBNET_MASK).Value;
            set => GetField(2, (int)DataFields.SUBNET_MASK).SetValue(value);
        }

        /// <summary>
        /// Gets or sets standard gateway
        /// </summary>
        public string StandardGateway
        {
            get => GetField(2, (int)DataFields.STANDARD_GATEWAY).Value;
            set => GetField(2, (int)DataFields.STANDARD_GATEWAY).SetValue(value);
        }

        /// <summary>
        /// Gets or sets DNS server
        /// </summary>
        public string DnsServer
        {
            get => GetField(2, (int)DataFields.DNS_SERVER).Value;
            set => GetField(2, (int)DataFields.DNS_SERVER).SetValue(value);
        }

        /// <summary>
        /// Creates a new instance of Mid with the
        /// last revision number.
        /// </summary>
        public Mid4212() : this(LAST_REVISION)
        {
        }

        /// <summary>
        /// Creates a new instance of Mid with a
        /// custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        /// <remarks><para>The implemented revisions are:</para><para>- 1</para><para>- 2</para></remarks>
        public Mid4212(int revision) : base(MID, revision)
        {
            // Every address property is set to an empty string, so each field holds a value even
            // when the caller sets none.
            _boolConverter = new BoolConverter();
            IPAddress = "";
            SubnetMask = "";
            StandardGateway = "";
            DnsServer = "";
        }

        /// <param name="fixedIp">IP is fixed or dynamic.</param>
        /// <param name="ipAddress">IP Address.</param>
        /// <param name="revision">Custom revision to use in the MID.</param>
        public Mid4212(bool fixedIp, string ipAddress, int revision = 1) : this(revision)
        {
            // The fixed-IP flag is set after the revision constructor has created the converter.
            FixedIP = fixedIp;
            IPAddress = ipAddress;
        }

        /// <param name="fixedIp">IP is fixed or dynamic.</param>
        /// <param name="ipAddress">IP Address.</param>
        /// <param name="subnetMask">Subnet mask.</param>
        /// <param name="standardGateway">Standard gateway.</param>
        /// <param name="dnsServer">DNS server.</param>
        /// <param name="revision">Custom revision to use in the MID.</param>
        public Mid4212(bool fixedIp, string ipAddress, string subnetMask, string standardGateway, string dnsServer, int revision = LAST_REVISION) : this(fixedIp, ipAddress, revision)
        {
            // This constructor defaults to the last revision so that the three extra fields are
            // part of the layout. Passing revision 1 sets them without them being part of the
            // revision 1 field list.
            SubnetMask = subnetMask;
            StandardGateway = standardGateway;
            DnsServer = dnsServer;
        }

        /// <summary>
        /// Registers the Datafields belonging to all implemented revisions.
        /// </summary>
        /// <returns>A Dictionary which contains revision as key and an ordered list of datafields as value.</returns>
        /// <remarks>
        /// <para>The datafields registered are:</para>
        /// <para>- Revision 1: FIXED_IP, IP_ADDRESS</para>
        /// <para>- Revision 2: All datafields</para>
        /// </remarks>
        protected override Dictionary<int, List<DataField>> RegisterDatafields()
        {
            // The flag is at 20 and the address covers 23..37. Each revision 2 address field is 15
            // characters wide, starting at 40, 57 and 74.
            return new Dictionary<int, List<DataField>>()
            {
                {
                    1,new List<DataField>()
                    {
                        new DataField((int)DataFields.FIXED_IP, 20, 1, true),
                        new DataField((int)DataFields.IP_ADDRESS, 23, 15, true)
                    }
                },
                {
                    2, new List<DataField>()
                    {
                        new DataField((int)DataFields.SUBNET_MASK, 40, 15, true),
                        new DataField((int)DataFields.STANDARD_GATEWAY, 57, 15, true),
                        new DataField((int)DataFields.DNS_SERVER, 74, 15, true)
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
            FIXED_IP,
            IP_ADDRESS,
            SUBNET_MASK,
            STANDARD_GATEWAY,
            DNS_SERVER
        }
    }
}
