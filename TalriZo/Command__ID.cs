namespace TalriZo
{
    /// <summary>
    /// Hardware id of the base station / RF module, sent as "^USN".
    /// </summary>
    public class Command__ID
        : AlredorCommand, IAlredorCommand
    {
        public string HardwareId { get; private set; }

        public Command__ID(SerialCore serialCore) : base(serialCore)
        {
            CommandString = "^USN";
        }


        /// <summary>
        /// Any non-empty reply is the id.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            if (result == "") return false;
            HardwareId = result;
            return true;
        }
    }
}
