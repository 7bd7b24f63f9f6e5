/*
 * Interprets the reply to a clear request. It succeeds when the stored reply is exactly "Cleared"
 * or exactly "None Saved", and sets the matching flag.
 */
namespace TalriZo
{
    public class Command_CLR
        : AlredorCommand, IAlredorCommand
    {
        public bool Cleared { get; private set; }
        public bool NoneSaved { get; private set; }

        public Command_CLR(SerialCore serialCore) : base(serialCore)
        {
        }


        protected override bool ParseResultFromGet(string result)
        {
            // Both flags test ResultString rather than the result argument, so at most one of them
            // can be true.
            this.Cleared = ResultString == "Cleared";
            this.NoneSaved = ResultString == "None Saved";

            return (this.Cleared || this.NoneSaved);
        }
    }
}
