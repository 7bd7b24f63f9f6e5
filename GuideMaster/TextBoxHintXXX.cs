/*
 * Markup extension that hands the XAML attribute its Text string unchanged, or null when Text was
 * not set.
 */
using System; 
using System.Windows.Markup;
using System.Xaml;

namespace GuideMaster
{
    public class TextBoxHintXXX : MarkupExtension
    {
        private string text;
        public string Text { get { return text; } 
            set {
                text = value; 
            } }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text;
        }
    }
}
