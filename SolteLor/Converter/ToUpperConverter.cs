using System;
using System.Globalization;
using System.Windows.Data;

using AlredorBasics;

namespace SolteLor.Converter {
    /// <summary>
    /// Converter: Letters are converted to uppercase
    /// </summary>
    public class ToUpperConverter : IValueConverter {
        /// <summary>
        /// Gets the length of the characters to uppercase.
        /// The rest is taken unchanged.
        /// </summary>
        /// <value>
        /// The length of the characters to uppercase.
        /// </value>
        public int ToUpperLength { get; set; }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is not string strValue || string.IsNullOrEmpty(strValue)) {
                // Null or non-string values come back as null; an empty string comes back
                // unchanged.
                return (value as string)!;
            }

            // A ToUpperLength of 0, or a string no longer than it, uppercases the whole string.
            // Example: ToUpperLength 2 turns "abcd" into "ABcd".
            return (ToUpperLength == 0 || strValue.Length <= ToUpperLength ? strValue.ToUpper() : strValue.Left(ToUpperLength).ToUpper() + strValue.Substring(ToUpperLength));
        }

        /// <summary>
        /// Converts a value back
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Supports one-way bindings only; writing back always yields null.
            return null!;
        }
    }
}
