/*
 * Attached bool? property that hides an element: when its value changes to true, the callback
 * collapses the FrameworkElement, and on false or null it makes it visible again; it is set and
 * read through SetShowOnDebugOnly and GetShowOnDebugOnly.
 */
using System.Windows;

namespace SolteLor
{
    public static class DebugVisibility
    {
        /// <summary>
        /// Default is null and the callback runs only when the value changes, so assigning null to
        /// a fresh element leaves its Visibility untouched.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisiblexxx", typeof(bool?), typeof(DebugVisibility),
                new PropertyMetadata(null, IsVisibleChangedCallback));

        public static string Test { get; set; }

        private static void IsVisibleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;
            // A null value is treated as false, so the element is made visible.
            if (GetShowOnDebugOnly(element) == true)
            {
                element.Visibility = Visibility.Collapsed;
            }
            else
            {
                element.Visibility = Visibility.Visible;
            }
        }

        public static void SetShowOnDebugOnly(DependencyObject element, bool? value) => element.SetValue(IsVisibleProperty, value);
        public static bool? GetShowOnDebugOnly(DependencyObject element) => (bool?)element.GetValue(IsVisibleProperty);
    }
}
