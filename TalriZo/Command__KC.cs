namespace TalriZo
{
    /// <summary>
    /// AES encryption: get "^KC" (reply "1" or "0"), SET "^KC,1|0" to switch it, SET "^KC,&lt;key&gt;"
    /// with the 16-character key. Firmware without AES does not answer it.
    /// </summary>
    public class Command__KC
        : AlredorCommand, IAlredorCommand
    {
        public bool Enabled { get; private set; }

        public Command__KC(SerialCore serialCore) : base(serialCore)
        {
            CommandString = "^KC";
        }


        public Command__KC(SerialCore serialCore, bool enabled) : this(serialCore)
        {
            CommandString += enabled ? ",1" : ",0";
        }


        public Command__KC(SerialCore serialCore, string key) : this(serialCore)
        {
            CommandString += "," + key;
        }


        protected override bool ParseResultFromGet(string result)
        {
            if (result != "1" && result != "0") return false;
            Enabled = (result == "1");
            return true;
        }
    }
}
