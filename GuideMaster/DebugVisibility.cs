/*
 * Attaches a nullable bool to WPF elements. Whenever its stored value changes on a
 * FrameworkElement, the callback collapses the element for true and shows it for false.
 * SetShowOnDebugOnly and GetShowOnDebugOnly write and read the same registered property that the
 * callback reacts to.
 */
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
    public static class DebugVisibility
    {
        public static string Test { get; set; }
        private static void IsVisibleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {            
            // Elements that are not FrameworkElements are left untouched.
            var uiElement = d as FrameworkElement;
            if (uiElement == null)
                return;

            // The callback reads the new value back through the getter rather than from
            // e.NewValue.
            bool showOnDebugOnly = GetShowOnDebugOnly(uiElement).Value;
            if (showOnDebugOnly)
            {
                uiElement.Visibility = Visibility.Collapsed;
            }
            else
            {
                uiElement.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// The default is null, so the callback first runs when a true or false value is set, and
        /// then on each later change.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
                DependencyProperty.RegisterAttached(
                        "IsVisiblexxx",
                        typeof(bool?),
                        typeof(DebugVisibility),
                        new PropertyMetadata(null, IsVisibleChangedCallback));
        public static void SetShowOnDebugOnly(DependencyObject element, bool? value) => element.SetValue(IsVisibleProperty, value);
        public static bool? GetShowOnDebugOnly(DependencyObject element) => (bool?)element.GetValue(IsVisibleProperty);
    }
}
