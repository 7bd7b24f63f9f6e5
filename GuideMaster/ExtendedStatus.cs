using SolteLor;
using System.Windows.Media;

namespace GuideMaster
{
    /// <summary>
    /// Statusinformation zur Anzeige mit Vortext, Info, Drehmoment, Winkel und Textfarbe
    /// </summary>
    public class ExtendedStatus
    {
        /// <summary>
        /// Farbe Enum
        /// </summary>
        public enum Color
        {
            /// <summary>
            /// Schwarz
            /// </summary>
            Black,
            /// <summary>
            /// Grün
            /// </summary>
            Green,
            /// <summary>
            /// Rot
            /// </summary>
            Red,
            /// <summary>
            /// Grau
            /// </summary>
            Gray
        }

        /// <summary>
        /// Inforamtion kann vor der Anzeige stehen (ist grau)
        /// </summary>
        public string PreText { get; }

        /// <summary>
        /// Inforamtion kann auch alleine stehen und bis zm nächsten Event bestehen
        /// </summary>
        public string InfoText { get; }

        /// <summary>
        /// Auf Wunsch kann auch direkt am Controller ein Schraubergebnis angezeigt werden
        /// </summary>
        public string TorqueText { get; }

        /// <summary>
        /// Auf Wunsch kann auch direkt am Controller ein Schraubergebnis angezeigt werden
        /// </summary>
        public string AngleText { get; }

        /// <summary>
        /// Textfarbe
        /// </summary>
        public Color TextColor { get; }

        /// <summary>
        /// Pinsel zur Textfarbe
        /// </summary>
        public SolidColorBrush TextBrush
        {
            get
            {
                // Black and any other value fall back to the black brush.
                switch (TextColor)
                {
                    case Color.Red: return System.Windows.Media.Brushes.Red;
                    case Color.Green: return System.Windows.Media.Brushes.Green;
                    case Color.Gray: return System.Windows.Media.Brushes.Gray;
                    default: return System.Windows.Media.Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Returns wether there is any info available to display
        /// </summary>
        public bool Available
        {
            get
            {
                // Only InfoText counts, so a status carrying only pre, torque or angle text
                // reports false. Text made only of spaces also counts as unavailable, and null is
                // handled by the null-conditional.
                return !string.IsNullOrEmpty(InfoText?.Trim(' '));
            }
        }

        /// <summary>
        /// Returns all text fields in one public string
        /// </summary>
        public string TotalText
        {
            get
            {
                // Null parts become empty but their separators stay. Pre "A" with info "OK" and
                // nothing else gives "A OK  ", with two trailing spaces.
                return PreText + " " + InfoText + " " + TorqueText + " " + AngleText;
            }
        }

        /// <summary>
        /// Erzeugt leeren ExtendedStatus
        /// </summary>
        public ExtendedStatus() : this(null, null)
        {
        }

        /// <summary>
        /// Erzeugt Ok- oder NOk-Text (je nach io) ohne Vortext, grün bzw. rot
        /// </summary>
        /// <param name="io"></param>
        public ExtendedStatus(bool io) : this(null, io ? Synonym.PassValue : Synonym.FailValue, io ? Color.Green : Color.Red)
        {
        }

        /// <summary>
        /// Erzeugt ExtendedStatus
        /// </summary>
        /// <param name="info"></param>
        /// <param name="color"></param>
        public ExtendedStatus(string info, Color color = Color.Black) : this(null, info, color)
        {
        }

        /// <summary>
        /// Erzeugt ExtendedStatus
        /// </summary>
        /// <param name="pre"></param>
        /// <param name="info"></param>
        /// <param name="color"></param>
        public ExtendedStatus(string pre, string info, Color color = Color.Black) : this(pre, info, null, null, color)
        {
        }

        /// <summary>
        /// Erzeugt ExtendedStatus mit Drehmoment- und Winkelwert
        /// </summary>
        /// <param name="pre"></param>
        /// <param name="torque"></param>
        /// <param name="angle"></param>
        /// <param name="color"></param>
        public ExtendedStatus(string pre, string torque, string angle, Color color = Color.Black) : this(pre, null, torque, angle, color)
        {
        }

        public string TestText { get; } = "Test";

        /// <summary>
        /// Erzeugt ExtendedStatus
        /// </summary>
        /// <param name="pre"></param>
        /// <param name="info"></param>
        /// <param name="torque"></param>
        /// <param name="angle"></param>
        /// <param name="color"></param>
        public ExtendedStatus(string pre, string info, string torque, string angle, Color color = Color.Black)
        {
            // Every other constructor chains to this one, and all properties are read-only
            // afterwards, so a status cannot change once created.
            PreText = pre;
            InfoText = info;
            TextColor = color;
            TorqueText = torque;
            AngleText = angle;
        }
    }
}
