/*
 * Sends the command and treats any reply as success without inspecting it.
 */
namespace TalriZo
{
    public class Command_RST
        : AlredorCommand, IAlredorCommand
    {
        public Command_RST(SerialCore serialCore) : base(serialCore) { }

        protected override bool ParseResult(string result)
        {
            return true;
        }
    }
}
