/*
 * Pairs a message-box image type with a display name and its icon, for use as one choice in a
 * list.
 */
using MsgBoxDialog;

using System.Windows;
using System.Windows.Media;

namespace SolteLor.ExecutionDialog
{
    public class DialogComboEntry
    {
        public MessageBoxImage Type { get; set; }
        public string Name { get; set; }
        public ImageSource Source { get; set; }

        public DialogComboEntry(MessageBoxImage type, string name)
        {
            Type = type;
            Name = name;
            // Source is computed once here, so changing Type later leaves it stale.
            Source = ExecutionDialogEntry.GetSource(type);
        }
    }
}
