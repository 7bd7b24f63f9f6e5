/*
 * Two markup extensions for XAML attributes. DebugExt always supplies false, whatever Test holds.
 * DebugVisible always supplies Visibility.Visible, and also recolours the element it is applied to
 * when that element is a MenuItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;

namespace GuideMaster
{
    public class DebugExt : MarkupExtension
    {
        public string Test { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return false;
        }
    }

    public class DebugVisible : MarkupExtension
    {
        public string Test { get; set; }
        public SolidColorBrush Color { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            _ = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
            var provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            var targetObject = provideValueTarget.TargetObject;

            // The brush is set once, when XAML applies the extension. Without a Color the item
            // turns DarkViolet, and targets that are not MenuItems are left unchanged.
            if (targetObject is MenuItem mi)
                mi.Foreground = Color != null ? Color : Brushes.DarkViolet;

            return Visibility.Visible;
        }
    }
}
