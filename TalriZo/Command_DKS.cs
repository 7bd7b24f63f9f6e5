/*
 * Treats the device's reply to a set request as successful only when the stored reply is exactly
 * "OK".
 */
namespace TalriZo
{
    public class Command_DKS
        : AlredorCommand, IAlredorCommand
    {
        public Command_DKS(SerialCore serialCore) : base(serialCore) { }


        protected override bool ParseResultFromSet(string result)
        {
            return (ResultString == "OK");
        }
    }
}
