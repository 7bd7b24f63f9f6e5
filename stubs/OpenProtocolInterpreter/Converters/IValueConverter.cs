// Replaces: OpenProtocolInterpreter (NuGet package, not served here), interface
// OpenProtocolInterpreter.Converters.IValueConverter<T>.
// Written from the callers in ControllerCore766.
namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Converts a field value between its text in a message and its typed form.
    /// </summary>
    public interface IValueConverter<T>
    {
        /// <summary>Text of a field (padding allowed) to value.</summary>
        T Convert(string value);

        /// <summary>Value to text, without padding (the field pads).</summary>
        string Convert(T value);
    }
}
