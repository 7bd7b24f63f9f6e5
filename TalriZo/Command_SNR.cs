using AlredorBasics;
using ControllerCore766;

namespace TalriZo
{
    /// <summary>
    /// Serial number and type: the reply is "&lt;serial&gt;,&lt;device type&gt;,&lt;hardware id&gt;",
    /// e.g. "123456789,W766 20,3".
    /// </summary>
    public class Command_SNR
        : AlredorCommand, IAlredorCommand
    {
        public int SerNum { get; private set; }
        public string DeviceType { get; private set; }
        public string HwId { get; private set; }
        public Wrench.WrenchModel Model { get; private set; }
        public Wrench.WrenchType Type { get; private set; } = Wrench.WrenchType.Unknown;
        /// <summary>
        /// Nominal size (e.g. 20), 0 if the type is not known.
        /// </summary>
        public int Size { get; private set; }

        public Command_SNR(SerialCore serialCore) : base(serialCore) { }


        /// <summary>
        /// Three fields with a numeric serial number, or false.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            if (args.Length != 3 || !Parser.ParseInt(args[0], out int serNum)) return false;

            SerNum = serNum;
            DeviceType = args[1];
            HwId = args[2];
            Model = Wrench.ParseModel(DeviceType);
            Type = Wrench.ParseType(DeviceType);
            Size = Parser.ParseInt(Wrench.GetSizeString(Type));

            return true;
        }
    }
}
