// Replaces: OpenProtocolInterpreter (NuGet package, not served here), marker interface
// OpenProtocolInterpreter.ParameterSet.IParameterSet.
namespace OpenProtocolInterpreter.ParameterSet
{
    /// <summary>Marker for messages of the parameter set group.</summary>
    public interface IParameterSet
    {
    }
}
