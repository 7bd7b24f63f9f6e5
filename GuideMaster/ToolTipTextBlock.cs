/*
 * TextBlock that lets its tooltip open only when trimming has actually cut the text. It measures
 * the full Text in the block's font and compares that width with ActualWidth.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace GuideMaster
{
    public class ToolTipTextBlock : TextBlock
    {
        public string MyText { get; set; }

        protected override void OnToolTipOpening(System.Windows.Controls.ToolTipEventArgs e)
        {
            if (this.TextTrimming != System.Windows.TextTrimming.None)
            {
                // Marking the event handled cancels the tooltip. Text 120 wide in a block 100 wide
                // counts as trimmed, so the tooltip shows.
                e.Handled = !IsTextTrimmed();
            }
        }

        private bool IsTextTrimmed()
        {
            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            FormattedText formattedText = new FormattedText(this.Text, CultureInfo.CurrentCulture, this.FlowDirection, typeface, this.FontSize, this.Foreground);
            return formattedText.Width > this.ActualWidth;
        }
    }
}
