// Replaces: OpenProtocolInterpreter (NuGet package, not served here), namespace
// OpenProtocolInterpreter.ApplicationController: MID 0270.
// Written from the callers in GuideMaster.
namespace OpenProtocolInterpreter.ApplicationController
{
    /// <summary>
    /// MID 0270 Controller reboot request. No data.
    /// </summary>
    public class Mid0270 : Mid
    {
        public const int MID = 270;

        public Mid0270() : base(MID, 1) { }
    }
}
