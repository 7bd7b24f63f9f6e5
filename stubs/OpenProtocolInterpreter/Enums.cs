// Replaces: OpenProtocolInterpreter (NuGet package, not served here): the enums and marker
// interfaces of the root namespace the callers use.
// Numbers are the Open Protocol codes (the callers cast them to and from int); names are the
// callers' (they are written to XML by name).
namespace OpenProtocolInterpreter
{
    /// <summary>Marker for messages that are sent by a controller.</summary>
    public interface IController
    {
    }

    /// <summary>Rotation direction: 0 = default, 1 = clockwise, 2 = counter-clockwise.</summary>
    public enum RotationDirection
    {
        Default = 0,
        Clockwise = 1,
        CounterClockwise = 2,
    }

    /// <summary>Job order (MID 0033 field "forced order").</summary>
    public enum ForcedOrder
    {
        FreeOrder = 0,
        ForcedOrder = 1,
        FreeAndForced = 2,
    }

    /// <summary>Which tightenings count in a job batch.</summary>
    public enum JobBatchMode
    {
        OnlyOkTightenings = 0,
        BothOkAndNokTightenings = 1,
    }

    /// <summary>Tool loosening during a job.</summary>
    public enum ToolLoosening
    {
        Enable = 0,
        Disable = 1,
        EnableOnlyOnNok = 2,
    }

    /// <summary>Status of a job (MID 0035).</summary>
    public enum JobStatus
    {
        NotCompleted = 0,
        Ok = 1,
        Nok = 2,
    }

    /// <summary>How a user-interface text (MID 0111) is removed.</summary>
    public enum RemovalCondition
    {
        WithNothing = 0,
        TimeDelayAfterCommandInput = 1,
        WhenRemovingSocket = 2,
    }
}
