// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.PLCUserData: MID 0240.
// Written from the callers in GuideMaster and the public description of Open Protocol.
namespace OpenProtocolInterpreter.PLCUserData
{
    /// <summary>
    /// MID 0240 User data download: up to 200 characters of user data, without prefix and without
    /// padding (the length goes in the header).
    /// </summary>
    public class Mid0240 : Mid
    {
        public const int MID = 240;
        private const int MAX_LENGTH = 200;

        private string UserData { get; set; } = string.Empty;

        public Mid0240() : base(MID, 1) { }

        public Mid0240(string userData) : this()
        {
            UserData = userData ?? string.Empty;
        }

        public override string Pack()
        {
            string data = UserData ?? string.Empty;
            return BuildPackage(data.Length > MAX_LENGTH ? data.Substring(0, MAX_LENGTH) : data);
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            UserData = new FieldReader(package).Rest(false);
            return this;
        }
    }
}
