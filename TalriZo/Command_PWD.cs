/*
 * Sends a password as the command parameter and keeps the value the device echoes back in
 * Password. A set reply is checked for the OK prefix, and the text after it is handed to
 * ParseResultFromGet, which stores it.
 */
using AlredorBasics;

namespace TalriZo
{
    public class Command_PWD
        : AlredorCommand, IAlredorCommand
    {
        public string Password { get; private set; }

        public Command_PWD(SerialCore serialCore) : base(serialCore) { }


        public Command_PWD(SerialCore serialCore, string password) : base(serialCore)
        {
            CommandString = Name + "," + password;
        }


        /// <summary>
        /// The reply looks like "OK,&lt;password&gt;". The echoed value is stored.
        /// </summary>
        protected override bool ParseResultFromSet(string result)
        {
            // Cleared first, so a reply without OK leaves Password empty rather than holding an
            // older value.
            Password = "";

            if (ResultString.Left(2) == "OK")
            {
                ParseResultFromGet(ResultString.Right(ResultString.Length - 3));
                return true;
            }
            return false;
        }


        protected override bool ParseResultFromGet(string result)
        {
            this.Password = result;

            return true;
        }
    }
}
