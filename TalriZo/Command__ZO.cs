namespace TalriZo
{
    /// <summary>
    /// Writes a zone address (see Zones): SET "^ZO,&lt;type&gt;,&lt;address&gt;" with the type's number.
    /// </summary>
    public class Command__ZO
        : AlredorCommand, IAlredorCommand
    {
        public enum ZoneCmdType
        {
            /// <summary>
            /// base station: its hardware signature (Zones.GetBaseStationHardwareAddress)
            /// </summary>
            WRITE_WRENCH = 0,
            /// <summary>
            /// base station: the zone address of its RF module (Zones.GetZoneAddress)
            /// </summary>
            WRITE_RF_BASEZONE = 1,
            /// <summary>
            /// RF module: its own zone address (Zones.GetZoneAddress)
            /// </summary>
            WRITE_RF_MODULE_ZONE = 2,
        }

        public Command__ZO(SerialCore serialCore, ZoneCmdType type, int address) : base(serialCore)
        {
            CommandString = $"^ZO,{(int)type},{address}";
        }
    }
}
