using AlredorBasics;

namespace TalriZo
{
    public class Command_IDN
        : AlredorCommand, IAlredorCommand
    {
        public string Ident { get; private set; }


        public Command_IDN(SerialCore serialCore) : base(serialCore) { }


        /// <summary>
        /// The device expects exactly 16 characters. Shorter names are padded with spaces and
        /// longer ones are cut.
        /// </summary>
        public Command_IDN(SerialCore serialCore, string ident) : this(serialCore)
        {
            if (ident.Length < 16)
            {
                ident = ident.PadRight(16);
            }
            else if (ident.Length > 16)
            {
                ident = ident.Left(16);
            }

            CommandString = Name + "," + ident;
        }


        protected override bool ParseResultFromSet(string result)
        {
            Ident = "";

            // The reply looks like "OK,<ident>". The ident after the separator is stored.
            if (ResultString.Left(2) == "OK")
            {
                ParseResultFromGet(ResultString.Right(ResultString.Length - 3));
                return true;
            }
            return false;
        }


        protected override bool ParseResultFromGet(string result)
        {
            Ident = result;
            return true;
        }


        /// <summary>
        /// Tries the command string as it is first, then with an appended x
        /// </summary>
        public override bool ExecuteCommand(int serNum = 0)
        {
            // first use the original string
            if (base.ExecuteCommand(serNum)) return true;

            // then add x and try again
            CommandString += "x";
            bool result = base.ExecuteCommand(serNum);

            // remove the x for future usage
            CommandString = CommandString.Left(CommandString.Length - 1);
            return result;
        }
    }
}
