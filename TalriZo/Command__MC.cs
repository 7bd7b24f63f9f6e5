using System;
using System.Globalization;
using AlredorBasics;

namespace TalriZo
{
    /// <summary>
    /// Base station / RF module configuration, sent as "^". The reply is
    /// "&lt;MHz&gt;,&lt;build date yyyyMMdd&gt;,&lt;build revision&gt;,&lt;paired wrench serial&gt;[,&lt;hardware address&gt;,&lt;RF module address&gt;]",
    /// e.g. "868.3,20230512,000,123456789,239,175"; the two addresses come only from firmware with zones.
    /// </summary>
    public class Command__MC
        : AlredorCommand, IAlredorCommand
    {
        public double FrequencyMHz { get; private set; }
        public DateTime BuildDate { get; private set; }
        public string BuildRevision { get; private set; }
        public int WrenchSerialNumber { get; private set; }
        /// <summary>
        /// Base station: hardware signature (Zones.GetBaseStationHardwareAddress); RF module: its zone address.
        /// </summary>
        public int HardwareAddress { get; private set; }
        public int RfModuleAddress { get; private set; }
        public bool ZonesSupported { get; private set; }

        public Command__MC(SerialCore serialCore) : base(serialCore)
        {
            CommandString = "^";
        }


        /// <summary>
        /// Four or six fields with numbers and a date where expected, or false.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            if (args.Length != 4 && args.Length != 6) return false;
            if (!Parser.ParseDouble(args[0], out double frequency) ||
                !DateTime.TryParseExact(args[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime buildDate) ||
                !Parser.ParseInt(args[3], out int wrenchSerialNumber)) return false;

            int hardwareAddress = 0, rfModuleAddress = 0;
            ZonesSupported = (args.Length == 6);
            if (ZonesSupported && (!Parser.ParseInt(args[4], out hardwareAddress) || !Parser.ParseInt(args[5], out rfModuleAddress))) return false;

            FrequencyMHz = frequency;
            BuildDate = buildDate;
            BuildRevision = args[2];
            WrenchSerialNumber = wrenchSerialNumber;
            HardwareAddress = hardwareAddress;
            RfModuleAddress = rfModuleAddress;
            return true;
        }
    }
}
