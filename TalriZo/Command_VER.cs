using AlredorBasics;

namespace TalriZo
{
    /// <summary>
    /// Firmware version: the reply is "&lt;version&gt;.&lt;revision&gt;.&lt;subrevision&gt;,&lt;revision text&gt;",
    /// e.g. "2.1.7,r1234".
    /// </summary>
    public class Command_VER
        : AlredorCommand, IAlredorCommand
    {
        public int Version { get; private set; }
        public int Revision { get; private set; }
        public int SubRevision { get; private set; }
        public string RevisionString { get; private set; }

        public Command_VER(SerialCore serialCore) : base(serialCore) { }


        /// <summary>
        /// Three numbers, or false; the revision text may be missing.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            string[] numbers = args[0].Split('.');
            if (args.Length > 2 || numbers.Length != 3) return false;
            if (!Parser.ParseInt(numbers[0], out int version) || !Parser.ParseInt(numbers[1], out int revision) || !Parser.ParseInt(numbers[2], out int subRevision)) return false;

            Version = version;
            Revision = revision;
            SubRevision = subRevision;
            RevisionString = (args.Length == 2) ? args[1] : "";
            return true;
        }
    }
}
