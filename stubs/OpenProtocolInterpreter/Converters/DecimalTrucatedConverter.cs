// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class
// OpenProtocolInterpreter.Converters.DecimalTrucatedConverter (spelling as the callers write it).
// Written from the callers in ControllerCore766 and GuideMaster and the public description
// of Open Protocol, which sends torque values as whole numbers of hundredths (value x 100).
using System;
using System.Globalization;

namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Decimals as whole numbers of 1/10^decimals, cut (not rounded): with 2 places 12.349 is sent
    /// as "1234" and "001234" reads as 12.34. Text with a decimal point reads as written.
    /// </summary>
    public class DecimalTrucatedConverter : IValueConverter<decimal>
    {
        private readonly decimal _factor;

        public DecimalTrucatedConverter(int decimalPlaces)
        {
            _factor = 1m;
            for (int i = 0; i < decimalPlaces; i++)
                _factor *= 10m;
        }

        public decimal Convert(string value)
        {
            string s = (value ?? string.Empty).Trim();
            if (s.Length == 0)
                return 0m;
            decimal d = decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
            return s.Contains('.') ? d : d / _factor;
        }

        public string Convert(decimal value)
        {
            return Math.Truncate(value * _factor).ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
