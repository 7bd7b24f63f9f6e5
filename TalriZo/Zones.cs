using System;

namespace TalriZo
{
    public static class Zones
    {
        /// <summary>
        ///  From the STWL RF Module Pairing Application Note
        ///  pg. 28
        ///  Hardware Mode Address Table
        ///  |Module|Addr. DIP-switch|Base Station Order Address | Zone |
        ///  |    1 |  1111  (0x0F)  |   1110  (0x0E)            | None |
        ///  |    2 |  1110  (0x0E)  |   1111  (0x0F)            | 20   |
        ///  |    3 |  1101  (0x0D)  |   1100  (0x0C)            | 19   |
        ///  |    4 |  1100  (0x0C)  |   1101  (0x0D)            | 18   |
        ///  |    5 |  1011  (0x0B)  |   1010  (0x0A)            | 17   |
        ///  |    6 |  1010  (0x0A)  |   1011  (0x0B)            | 16   |
        ///  |  ... |  ...           |   ...                     | ...  |
        ///  |   19 |  0011  (0x03)  |   0010  (0x02)            | 2    |
        ///  |   20 |  0010  (0x02)  |   0011  (0x03)            | 1    |
        ///  |   21 |  0001  (0x01)  |   0000  (0x00)            | None |
        ///  |   22 |  0000  (0x00)  |   0001  (0x01)            | None |
        /// 
        ///  From the Base Station Communication Protocol Specification
        ///  pg. 1
        ///  
        /// 9.2.1.1 Hardware Signature Byte (43 – 0x2B) 
        /// This value can be changed based on the zone address of the base station.  
        /// Value Range is: [235 – 255] for a zone value of [1 – 20]
        /// 
        /// 10.1.1 Zone(ZN) Addressing 
        /// The Setup-TV Watch Messaging System uses a zone number to communicate with the each base
        /// station. The Base Station is set up to operate within a single zone.  There are [0-20] possible
        /// zones available in the Setup-TV Watch Messaging System. The following defines the address value
        /// of the zone, the Base Station, and the [RF Module] (see Table 3). One RF Module is paired with a
        /// single basestation to create a zone.  In most cases a zone contains a single Base Station/RF Module,
        /// but in some cases this may not be true.  Note that there are two special zones, a zero and a
        /// silent zone.  The zero zone is used when one RF Module (Master) needs to pair to several base
        /// stations.  The silent zone is used to pair two RF Modules to each other.
        /// 
        /// zone        address position    addrress value      base station position   base station value
        /// 0 (unset)   224                 224                 235                     235
        /// 1           TOP - 1             175                 TOP - 1                 239
        /// 2           TOP - 2             174                 TOP - 2                 238
        /// 3           TOP - 3             173                 TOP - 3                 237
        /// 4           TOP - 4             172                 TOP - 4                 236
        /// 
        /// </summary>

        public const int UnsetZone = 0;
        public const int MinZone = 1;
        public const int MaxZone = 20;

        public static int GetBaseStationHardwareAddress(int zone)
        {
            // The unset zone is tested first, because 0 lies outside MinZone..MaxZone and would
            // otherwise get 0 back.
            if (zone == UnsetZone)
            {
                return 235;  // 224 + 11
            }
            if (zone < MinZone || zone > MaxZone)
            {
                // Out-of-range zones get 0, which differs from the unset zone's 235.
                return 0;
            }
            // Zone 1 gives 239 and zone 20 gives 220.
            return 240 - zone;
        }

        public static int GetZoneAddress(int zone)
        {
            if (zone == UnsetZone)
            {
                return 224;
            }
            if (zone < MinZone || zone > MaxZone)
            {
                // Out-of-range zones get 0, which differs from the unset zone's 224.
                return 0;
            }
            // Zone 1 gives 175 and zone 20 gives 156.
            return 176 - zone;
        }

        /// <summary>
        /// Determines zone by RF Module address
        /// </summary>
        /// <param name="rfModuleAddress"></param>
        /// <returns>Zone number if "normal", else 0</returns>
        public static int GetZone(int rfModuleAddress)
        {
            // Inverts GetZoneAddress, so 175 gives zone 1 and 156 gives zone 20.
            var z = 176 - rfModuleAddress;
            if (z >= MinZone && z <= MaxZone)
            {
                return z;
            }
            // Any address outside 156..175 lands here, including the unset address 224 (176 - 224
            // = -48).
            return UnsetZone;
        }

        /// <summary>
        /// Returns zone by base station hardware address and RF Module address if "normal",
        /// else zero (unset zone)
        /// </summary>
        /// <param name="baseStationHardwareAddress"></param>
        /// <param name="rfModuleAddress"></param>
        /// <returns>Zone number if "normal", else 0</returns>
        public static int GetZone(int baseStationHardwareAddress, int rfModuleAddress)
        {
            int zone = (176 - rfModuleAddress);    // zone number
            // Both addresses must name the same zone, as 239 with 175 does for zone 1. The unset
            // pair 235/224 gives 5 against -48, so it returns 0.
            if ((240 - baseStationHardwareAddress) == zone && zone == GetZone(rfModuleAddress))
            {
                return zone;
            }
            return UnsetZone;
        }

    }
}
