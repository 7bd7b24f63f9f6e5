// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class
// OpenProtocolInterpreter.Converters.DecimalTrucatedConverter (spelling as the callers write it).
// Written from the callers in 003_ControllerCore766.
using System;
using System.Globalization;

namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Decimals as text with a point and a fixed number of decimal places, cut (not rounded)
    /// to that number: 12.349 with 2 places is "12.34".
    /// </summary>
    public class DecimalTrucatedConverter : IValueConverter<decimal>
    {
        private readonly int _decimalPlaces;

        public DecimalTrucatedConverter(int decimalPlaces)
        {
            _decimalPlaces = decimalPlaces;
        }

        public decimal Convert(string value)
        {
            string s = (value ?? string.Empty).Trim();
            return s.Length == 0 ? 0m : decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public string Convert(decimal value)
        {
            decimal factor = 1m;
            for (int i = 0; i < _decimalPlaces; i++)
                factor *= 10m;
            decimal truncated = Math.Truncate(value * factor) / factor;
            return truncated.ToString("F" + _decimalPlaces, CultureInfo.InvariantCulture);
        }
    }
}
