using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SolteLor.Converter;

/// <summary>
/// class for a Multi-Value group of bools
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public class MultiBoolToVisibilityConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IMultiValueConverter {
    /// <summary>
    /// the mode of this group
    /// </summary>
    public enum Modes {
        /// <summary>
        /// all boolean values need to be true
        /// </summary>
        And,

        /// <summary>
        /// at minimum one boolean value needs to be true
        /// </summary>
        Or
    }

    /// <summary>
    /// every (boolean) value that is packed here needs to be true to show or hide (depending of the property <see cref="NotVisible"/>).
    /// </summary>
    public Modes Mode { get; set; }

    /// <summary>
    /// Visibility-state to show when any value is wrong.
    /// The others are shown.
    /// Default: Visibility.Hidden.
    /// </summary>
    public Visibility NotVisible { get; set; } = Visibility.Hidden;

    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider) {
        // Returning itself lets the converter be written inline in XAML as a markup extension,
        // without declaring it as a resource.
        return this;
    }

    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
        // A Mode other than And or Or leaves state false, so the result is NotVisible.
        bool state = false;

        if (Mode == Modes.And) {
            // And starts from true, so an empty array, or one with no bool in it, gives Visible.
            state = true;

            foreach (object value in values) {
                // Values that are not bool are skipped and do not count as false.
                if (value is bool) {
                    state = state && (bool)value;
                }
            }
        }

        if (Mode == Modes.Or) {
            // Or stops at the first true; with none found the result is NotVisible.
            state = false;

            foreach (object value in values) {
                if (value is bool && (bool)value) {
                    state = true;
                    break;
                }
            }
        }

        // Example: true and false give NotVisible (Hidden by default) under And, and Visible under
        // Or.
        return (state ? Visibility.Visible : NotVisible);
    }

    /// <inheritdoc />
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
        // Supports one-way bindings only.
        throw new NotImplementedException("MultiBoolToVisibilityConverter.ConvertBack not implemented");
    }
}
