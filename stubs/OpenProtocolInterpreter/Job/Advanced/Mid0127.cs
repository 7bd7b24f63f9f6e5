// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.Job.Advanced: MID 0127.
// Written from the callers in GuideMaster and the public description of Open Protocol.
namespace OpenProtocolInterpreter.Job.Advanced
{
    /// <summary>
    /// MID 0127 Abort job. No data.
    /// </summary>
    public class Mid0127 : Mid
    {
        public const int MID = 127;

        public Mid0127() : base(MID, 1) { }
    }
}
