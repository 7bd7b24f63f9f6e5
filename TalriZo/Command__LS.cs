namespace TalriZo
{
    /// <summary>
    /// Status LED on or off: get "^LS" (reply "1" or "0"), SET "^LS,1|0".
    /// </summary>
    public class Command__LS
        : AlredorCommand, IAlredorCommand
    {
        public bool Enabled { get; private set; }

        public Command__LS(SerialCore serialCore) : base(serialCore)
        {
            CommandString = "^LS";
        }


        public Command__LS(SerialCore serialCore, bool enabled) : this(serialCore)
        {
            CommandString += enabled ? ",1" : ",0";
        }


        protected override bool ParseResultFromGet(string result)
        {
            if (result != "1" && result != "0") return false;
            Enabled = (result == "1");
            return true;
        }
    }
}
