/*
 * Reads a clicks counter from the device's get reply by parsing the reply text as an integer.
 */
namespace TalriZo
{
    public class Command_CLC
        : AlredorCommand, IAlredorCommand
    {
        public int Clicks { get; private set; }

        public Command_CLC(SerialCore serialCore) : base(serialCore) { }


        protected override bool ParseResultFromGet(string result)
        {
            this.Clicks = AlredorBasics.Parser.ParseInt(result);

            return true;
        }
    }
}
