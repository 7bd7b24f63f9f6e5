using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace GuideMaster
{
    /// <summary>
    /// Zeigt einen Text ohne Steuerzeichen (Escape und alle anderen unter 0x20), wie sie in Texten
    /// von Geräten stehen können. Andere Werte bleiben unverändert. Nur zur Anzeige.
    /// </summary>
    public class SkipEscapeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return new string(text.Where(c => !char.IsControl(c)).ToArray());
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
