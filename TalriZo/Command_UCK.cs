namespace TalriZo
{
    public class Command_UCK
        : AlredorCommand, IAlredorCommand
    {
        public Command_UCK(SerialCore serialCore) : base(serialCore) { }


        protected override bool ParseResultFromSet(string result)
        {
            // Only an exact "OK" reply counts as success.
            return (ResultString == "OK");
        }
    }
}
