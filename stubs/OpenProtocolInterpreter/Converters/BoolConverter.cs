// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class
// OpenProtocolInterpreter.Converters.BoolConverter.
// Written from the callers in ControllerCore766 and GuideMaster.
namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Flags as one character: "1" = true, "0" = false.
    /// </summary>
    public class BoolConverter : IValueConverter<bool>
    {
        public bool Convert(string value) => (value ?? string.Empty).Trim() == "1";

        public string Convert(bool value) => value ? "1" : "0";
    }
}
