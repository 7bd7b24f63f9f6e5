// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class
// OpenProtocolInterpreter.Converters.DateConverter.
// Written from the callers in ControllerCore766 and GuideMaster.
using System;
using System.Globalization;

namespace OpenProtocolInterpreter.Converters
{
    /// <summary>
    /// Time stamps as 19 characters "yyyy-MM-dd:HH:mm:ss"; an empty field reads as DateTime.MinValue.
    /// </summary>
    public class DateConverter : IValueConverter<DateTime>
    {
        private const string FORMAT = "yyyy-MM-dd:HH:mm:ss";

        public DateTime Convert(string value)
        {
            string s = (value ?? string.Empty).Trim();
            if (s.Length == 0)
                return DateTime.MinValue;
            return DateTime.ParseExact(s, FORMAT, CultureInfo.InvariantCulture);
        }

        public string Convert(DateTime value) => value.ToString(FORMAT, CultureInfo.InvariantCulture);
    }
}
