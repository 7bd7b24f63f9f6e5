using System.Windows.Controls;

namespace SolteLor.UserReport
{
    internal class TextBoxHit : Report
    {
        internal static void Clicked(string menu, TextBox tb)
        {
            // A click on an already focused box is skipped, so only the click that selects it is
            // reported.
            if (tb.IsFocused)
            {
                // TextBoxHit.Clicked wird bei der TextBox-Auswahl 2x aufgerufen
                return;
            }

            WriteReportNew(menu, "selected TextBox '" + tb.Name + "' (" + tb.Text + ")");
        }

        internal static void Changed(string menu, TextBox tb)
        {
            // Changes made while unfocused, such as by code or binding, are not reported.
            if (!tb.IsFocused)
            {
                // derzeit nimme ich die Text-Aenderungen nur wahr, wenn die Textbox in Fokus ist
                return;
            }

            WriteReportNew(menu, "TextBox '" + tb.Name + "' changed to '" + tb.Text + "'");
        }
    }
}
