/*
 * One line of debug text with the brush to draw it in; the text defaults to empty and the colour
 * to black.
 */
using System.Windows.Media;


namespace SolteLor
{
    public class DebugLine
    {
        public string text;
        public SolidColorBrush color;

        public DebugLine()
        {
            text = "";
            color = Brushes.Black;
        }

        public DebugLine(string text)
        {
            this.text = text;
            this.color = Brushes.Black;
        }

        public DebugLine(SolidColorBrush color, string text)
        {
            this.text = text;
            this.color = color;
        }
    }
}
