/*
 * Reports a RadioButton click as its content and group name, as a forced report.
 */
using System.Windows.Controls;

namespace SolteLor.UserReport
{
    internal class RadioButtonHit : Report
    {
        internal static void Clicked(string menu, RadioButton rb)
        {
            WriteReportNew(menu, $"selected '{rb.Content}' in RadioButton group '{rb.GroupName}'");
        }
    }
}
