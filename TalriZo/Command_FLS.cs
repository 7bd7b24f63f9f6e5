/*
 * Builds a flash command from a colour initial, an optional beep flag and a duration in seconds.
 * The set reply is accepted only when it is exactly "OK".
 */
using AlredorBasics;

namespace TalriZo
{
    public class Command_FLS
        : AlredorCommand, IAlredorCommand
    {
        public enum Colors
        {
            Red = 0,
            Yellow = 1,
            Green = 2
        }

        public Command_FLS(SerialCore serialCore, Colors color, int seconds, bool beep) : base(serialCore)
        {
            // Red, Yellow and Green give "R", "Y" and "G". With beep on, Green for 5 seconds
            // appends ",G,B,5".
            CommandString += "," + color.ToString().Left(1);
            if (beep) CommandString += ",B";
            CommandString += $",{seconds}";
        }


        protected override bool ParseResultFromSet(string result)
        {
            return (result == "OK");
        }
    }
}
