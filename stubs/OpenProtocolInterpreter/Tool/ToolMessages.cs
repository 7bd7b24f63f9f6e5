// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Tool: MID 0042 and 0043.
// Written from the callers in GuideMaster and the public description of Open Protocol.
namespace OpenProtocolInterpreter.Tool
{
    /// <summary>
    /// MID 0042 Disable tool. No data.
    /// </summary>
    public class Mid0042 : Mid
    {
        public const int MID = 42;

        public Mid0042() : base(MID, 1) { }
    }

    /// <summary>
    /// MID 0043 Enable tool. No data.
    /// </summary>
    public class Mid0043 : Mid
    {
        public const int MID = 43;

        public Mid0043() : base(MID, 1) { }
    }
}
