/*
 * Reads a loads counter from the device's get reply by parsing the reply text as an integer.
 */
namespace TalriZo
{
    public class Command_LOC
        : AlredorCommand, IAlredorCommand
    {
        public int Loads { get; private set; }

        public Command_LOC(SerialCore serialCore) : base(serialCore) { }


        protected override bool ParseResultFromGet(string result)
        {
            this.Loads = AlredorBasics.Parser.ParseInt(result);

            return true;
        }
    }
}
