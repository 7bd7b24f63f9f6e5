// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class
// OpenProtocolInterpreter.Converters.Int32Converter.
// Written from the callers in ControllerCore766 and GuideMaster.
using System.Globalization;

namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Whole numbers as decimal digits; an empty (or all-space) field reads as 0, a minus sign is kept.
    /// </summary>
    public class Int32Converter : IValueConverter<int>
    {
        public int Convert(string value)
        {
            string s = (value ?? string.Empty).Trim();
            return s.Length == 0 ? 0 : int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public string Convert(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
