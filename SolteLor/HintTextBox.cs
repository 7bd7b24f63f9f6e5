using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor
{
    /// <summary>
    /// TextBox that shows a grey hint (e.g. the default value or "required") while it is empty.
    /// </summary>
    public class HintTextBox : TextBox
    {
        private string hintText;
        private bool hintWarning;
        private bool hintIgnoreSpaces;

        /// <summary>
        /// Text shown while the box is empty; null or "" shows nothing.
        /// </summary>
        public string HintText
        {
            get => hintText;
            set
            {
                hintText = value;
                UpdateHint();
            }
        }

        /// <summary>
        /// Shows the hint in red (a required entry is missing).
        /// </summary>
        public bool HintWarning
        {
            get => hintWarning;
            set
            {
                hintWarning = value;
                UpdateHint();
            }
        }

        /// <summary>
        /// Text made of spaces only counts as empty.
        /// </summary>
        public bool HintIgnoreSpaces
        {
            get => hintIgnoreSpaces;
            set
            {
                hintIgnoreSpaces = value;
                UpdateHint();
            }
        }

        public HintTextBox()
        {
            TextChanged += (s, e) => UpdateHint();
        }

        private void UpdateHint()
        {
            bool empty = HintIgnoreSpaces ? string.IsNullOrWhiteSpace(Text) : string.IsNullOrEmpty(Text);
            if (!empty || string.IsNullOrEmpty(HintText))
            {
                ClearValue(BackgroundProperty);
                return;
            }
            TextBlock hint = new TextBlock
            {
                Text = HintText,
                FontStyle = FontStyles.Italic,
                Foreground = HintWarning ? Brushes.Red : Brushes.Gray,
                Margin = new Thickness(2, 0, 0, 0),
            };
            Background = new VisualBrush(hint)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Center,
            };
        }
    }
}
