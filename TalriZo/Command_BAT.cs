/*
 * Reads the battery level from the device's get reply. It strips any percent sign and then parses
 * the rest as an integer.
 */
using System;

namespace TalriZo
{
    public class Command_BAT
        : AlredorCommand, IAlredorCommand
    {
        public int BatteryLevel { get; private set; }

        /// <summary>
        /// Starts at -1, so the level reads -1 until a reply has been parsed.
        /// </summary>
        public Command_BAT(SerialCore serialCore) : base(serialCore) { BatteryLevel = -1; }


        protected override bool ParseResultFromGet(string result)
        {
            result = result.Replace("%", "");
            this.BatteryLevel = AlredorBasics.Parser.ParseInt(result);

            return true;
        }
    }
}
