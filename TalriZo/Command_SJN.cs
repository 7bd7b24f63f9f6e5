/*
 * Sends a text with a display colour and a flag for showing it during tightening. The set reply is
 * accepted only when it is exactly "OK".
 */
namespace TalriZo
{
    public class Command_SJN
        : AlredorCommand, IAlredorCommand
    {
        public Command_SJN(SerialCore serialCore) : base(serialCore) 
        {
            // A null Name leaves an empty command string instead.
            CommandString = Name ?? "";
        }


        /// <summary>
        /// The short form uses white on black and shows the text during tightening.
        /// </summary>
        public Command_SJN(SerialCore serialCore, string text) : this(serialCore, text, Command_MSG.Colors.WhiteOnBlack, true) { }


        public Command_SJN(SerialCore serialCore, string text, Command_MSG.Colors color, bool displayDuringTightening) : base(serialCore)
        {
            // The flag goes out as 1 or 0. For example, "Bolt" with GreenOnBlack and false gives
            // ",1,0,Bolt".
            CommandString = $"{Name},{(int)color},{(displayDuringTightening ? 1 : 0)},{text}";
        }


        protected override bool ParseResultFromSet(string result)
        {
            return (ResultString == "OK");
        }
    }
}
