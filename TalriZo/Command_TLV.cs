using System;
using System.Linq;
using AlredorBasics;
using static ControllerCore766.Constants;

namespace TalriZo
{
    /// <summary>
    /// The last four loads: the reply holds four groups "&lt;load in thousandths&gt;,&lt;unit&gt;,&lt;unix seconds&gt;",
    /// e.g. "12500,Nm,1399514269,...".
    /// </summary>
    public class Command_TLV
        : AlredorCommand, IAlredorCommand
    {
        private const int Loads = 4;

        public double[] LoadArray { get; } = new double[Loads];
        public Units[] UnitArray { get; } = new Units[Loads];
        public DateTime[] DateArray { get; } = new DateTime[Loads];

        public Command_TLV(SerialCore serialCore) : base(serialCore) { }


        /// <summary>
        /// Twelve fields with known units, or false; the arrays keep their size of four.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            if (args.Length != 3 * Loads) return false;

            for (int i = 0; i < Loads; i++)
            {
                if (!Parser.ParseInt(args[3 * i], out int load) || !unitCmdList.ContainsValue(args[3 * i + 1]) || !long.TryParse(args[3 * i + 2], out long seconds)) return false;

                LoadArray[i] = load / 1000.0;
                UnitArray[i] = unitCmdList.First(u => u.Value == args[3 * i + 1]).Key;
                // Unix seconds, shown in local time.
                DateArray[i] = DateTimeOffset.FromUnixTimeSeconds(seconds).DateTime.ToLocalTime();
            }
            return true;
        }
    }
}
