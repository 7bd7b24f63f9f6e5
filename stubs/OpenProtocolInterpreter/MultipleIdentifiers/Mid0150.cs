// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.MultipleIdentifiers: MID 0150.
// Written from the callers in GuideMaster and the public description of Open Protocol.
namespace OpenProtocolInterpreter.MultipleIdentifiers
{
    /// <summary>
    /// MID 0150 Identifier download request: up to 100 characters of identifier data, without
    /// prefix and without padding.
    /// </summary>
    public class Mid0150 : Mid
    {
        public const int MID = 150;
        private const int MAX_LENGTH = 100;

        private string IdentifierData { get; set; } = string.Empty;

        public Mid0150() : base(MID, 1) { }

        public Mid0150(string identifierData) : this()
        {
            IdentifierData = identifierData ?? string.Empty;
        }

        public override string Pack()
        {
            string data = IdentifierData ?? string.Empty;
            return BuildPackage(data.Length > MAX_LENGTH ? data.Substring(0, MAX_LENGTH) : data);
        }

        public override Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            IdentifierData = new FieldReader(package).Rest(false);
            return this;
        }
    }
}
