/*
 * Writes text to a numbered display line in one of eleven colour pairs, sending the colour as the
 * enum's integer value. The reply is accepted only when it is exactly "OK".
 */
namespace TalriZo
{
    public class Command_MSG
        : AlredorCommand, IAlredorCommand
    {
        public enum Colors
        {
            RedOnBlack = 0,
            GreenOnBlack = 1,
            WhiteOnBlack = 2,
            YellowOnBlack = 3,
            RedOnGray = 4,
            GreenOnGray = 5,
            AlredorGreenOnBlack = 6,
            GrayOnBlack = 7,
            WhiteOnGray = 8,
            BlueOnBlack = 9,
            RedOnYellow = 10,
        }

        public Command_MSG(SerialCore serialCore) : base(serialCore) { }


        public Command_MSG(SerialCore serialCore, int line) : base(serialCore)
        {
            // With only a line number, the command carries no colour or text, for example ",3"
            // after the name.
            CommandString = $"{Name},{line}";
        }


        public Command_MSG(SerialCore serialCore, int line, Colors color, string text) : this(serialCore, line)
        {
            CommandString += $",{(int)color},{text}";
        }


        protected override bool ParseResult(string result)
        {
            return (result == "OK");
        }
    }
}
