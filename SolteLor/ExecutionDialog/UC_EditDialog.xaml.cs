#nullable enable

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AlredorBasics;

namespace SolteLor.ExecutionDialog {
    /// <summary>
    /// user control to edit a <see cref="ExecutionDialogEntry"/>
    /// </summary>
    public partial class UC_EditDialog : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// keep Windows WPF Designer from breaking
        /// </summary>
        private readonly bool initActive;

        /// <summary>
        /// holds the edited <see cref="ExecutionDialogEntry"/>
        /// </summary>
        public ExecutionDialogEntry ExecEntry { get; set; }

        /// <summary>
        /// ComboBox entries for the <see cref="ExecutionDialogEntry.MboxImage"/>
        /// </summary>
        public ObservableCollection<DialogComboEntry> DialogComboEntries { get; set; }

        /// <summary>
        /// event required in, user control
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// event required in, user control
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// constructor
        /// Initializes a new instance of the <see cref="UC_EditDialog"/> user control
        /// </summary>
        public UC_EditDialog() {
            // initActive stays true until InitializeComponent has run, so the SelectionChanged and
            // TextChanged events raised while the XAML is built return early and never reach
            // SomethingChanged.
            initActive = true;

            // Set the DataContext to itself so the bindings find the properties of this control.
            DataContext = this;

            // Initialize ...
            ExecEntry = new ExecutionDialogEntry();
            // Text starts as an empty string because the add-symbol handler calls Insert on it
            // directly.
            ExecEntry.Text = "";
            // The list must exist before InitializeComponent, since the ItemsSource binding reads
            // it then and no change notification is raised for it later.
            DialogComboEntries = FillDialogComboList();

            InitializeComponent();

            // From here on, selection, text and checkbox changes are forwarded to
            // ExecEntry.SomethingChanged.
            initActive = false;
        }

        /// <summary>
        /// event-method: combobox-control -> change of the selection
        /// </summary>
        private void DialogSymbol_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (initActive) {
                // prevent error at window load
                return;
            }

            SomethingChanged(sender);
        }

        /// <summary>
        /// event-method: textbox-control -> a key press was completed
        /// disable a new line if max line count has been reached
        /// </summary>
        private void DialogText_TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            TextBox? textBox = sender as TextBox;

            // Enter is swallowed only once the line count has reached MaxLines; every other key,
            // and Enter below the limit, passes through.
            if ((e.Key == Key.Enter) && (textBox!.LineCount >= textBox.MaxLines)) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// event-method: textbox-control -> the text has changed
        /// </summary>
        private void DialogText_TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (initActive) {
                // prevent error at window load
                return;
            }

            SomethingChanged(sender);
        }

        /// <summary>
        /// event-method: click -> add-symbol listitem
        /// </summary>
        private void AddSymbol_ComboBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            ComboBoxItem? comboBoxItem = sender as ComboBoxItem;
            // Item content may be a plain string or a MultiComboEntry, whose Name is used; any
            // other content gives null and nothing is inserted.
            string? symbolName = comboBoxItem!.Content as string ?? ((comboBoxItem.Content is MultiComboEntry comboEntry) ? comboEntry.Name : null);

            if (symbolName == null) {
                return;
            }

            // The caret is read before Text is replaced, because the new text coming back through
            // the binding moves the selection.
            int cursorPosition = DialogText_TextBox.SelectionStart;

            ExecEntry!.Text = ExecEntry.Text!.Insert(cursorPosition, symbolName);
            DialogText_TextBox.SelectionStart = cursorPosition + 1;
        }

        /// <summary>
        /// event-method: button -> preview dialog as an mbox message window
        /// </summary>
        private void DialogPreview_Click(object sender, RoutedEventArgs e) {
            ExecEntry.Show();
        }

        /// <summary>
        /// fill the ListBox with static image-types for the message-boxes of Win32
        /// </summary>
        private static ObservableCollection<DialogComboEntry> FillDialogComboList() {
            return new ObservableCollection<DialogComboEntry>() {
                new DialogComboEntry(MessageBoxImage.None, GetName(MessageBoxImage.None)),
                new DialogComboEntry(MessageBoxImage.Information, GetName(MessageBoxImage.Information)),
                new DialogComboEntry(MessageBoxImage.Question, GetName(MessageBoxImage.Question)),
                new DialogComboEntry(MessageBoxImage.Warning, GetName(MessageBoxImage.Warning))
            };
        }

        /// <summary>
        /// translated mbox image-type
        /// </summary>
        public static string GetName(MessageBoxImage type, string? language = null) {
            // None and any other type not listed map to "-"; a null language is passed on to
            // GetLocLang as is.
            return type switch {
                MessageBoxImage.Question => Misc.GetLocLang("Execute_Dialog_Image_Question", language),
                MessageBoxImage.Warning => Misc.GetLocLang("Execute_Dialog_Image_Warning", language),
                MessageBoxImage.Information => Misc.GetLocLang("Execute_Dialog_Image_Info", language),
                _ => "-"
            };
        }

        /// <summary>
        /// event-method: checkbox-control -> the state has changed
        /// </summary>
        private void ShowResult_CheckBox_Click(object sender, RoutedEventArgs e) {
            SomethingChanged(sender);
        }

        /// <summary>
        /// the text or image-type has changed, call the event
        /// </summary>
        private void SomethingChanged(object sender) {
            // The sender is not used; listeners receive the entry itself, and nothing happens when
            // no handler is attached.
            ExecEntry.SomethingChanged?.Invoke(ExecEntry);
        }

        /// <summary>
        /// event-method: button -> save current setting to archives folder
        /// </summary>
        private void SaveToArchives_Click(object sender, RoutedEventArgs e) {
            // forgive the Null Reference Exception possibility, I know what I'm doing
            ExecEntry.Text = ExecEntry.Text?.Trim(ExecutionDialogEntry.TrimChars) ?? "";

            // The check runs after trimming, so text made only of TrimChars counts as empty and is
            // not archived; the trimmed text also stays in the editor.
            if (string.IsNullOrEmpty(ExecEntry.Text)) {
                // The busy pointer is not shown yet on this path, so there is nothing to restore.
                Misc.BeepPointer();

                // message to the customer not required, "beep" is enough
                return;
            }

            // first, determine archives folder
            Misc.ShowBusyPointer();
            string archivesFolder = ExecEntry.ArchivesFolder;

            // load all entries in that folder
            DialogRepository repository = new DialogRepository();
            // A null load result is treated as an empty list, so saving to a folder without
            // entries starts a new collection.
            ObservableCollection<ExecutionDialogEntry> all = repository.Load(archivesFolder) ?? new ObservableCollection<ExecutionDialogEntry>();

            //
            // do not add double entries
            //
            ExecutionDialogEntry? result = all.FirstOrDefault(d => d.HasSameValues(ExecEntry));
            // Duplicates are found with HasSameValues, not by reference. This early return must
            // restore the pointer itself because it skips the restore at the end.
            if (result != null) {
                Misc.BeepPointer();
                Misc.ShowNormalPointer();

                // message to the customer not required
                return;
            }

            // add the new entry
            all.Add(ExecEntry);

            // save
            repository.Save(archivesFolder, all);

            // Keeps the busy pointer visible for 300 ms after saving.
            Thread.Sleep(300);
            Misc.ShowNormalPointer();
        }

        /// <summary>
        /// event-method: button -> load from archives folder
        /// </summary>
        private void LoadFromArchives_Click(object sender, RoutedEventArgs e) {
            // first, determine archives folder
            Misc.ShowBusyPointer();
            string archivesFolder = ExecEntry.ArchivesFolder;

            // load all entries in that folder
            DialogRepository repository = new DialogRepository();
            // A null result is passed to the dialog unchanged.
            ObservableCollection<ExecutionDialogEntry>? all = repository.Load(archivesFolder);
            // The pointer is restored before the modal dialog opens, so it is not shown as busy
            // while the user chooses.
            Misc.ShowNormalPointer();

            // show the dialog
            ArchivesDialog dialog = new();
            bool okPressed = dialog.ShowDialog(all, out ExecutionDialogEntry? selectedEntry);

            // take the selected entry
            if (okPressed) {
                // save this, to not loose the <LastUsed>
                repository.Save(archivesFolder, all);

                if (selectedEntry is not null) // just to avoid warning that will always be true
                {
                    // The fields are copied into the existing ExecEntry rather than replacing it.
                    // The bindings and the SomethingChanged handler are attached to that instance,
                    // and no change notification is raised for ExecEntry.
                    ExecEntry!.Text = selectedEntry.Text;
                    ExecEntry.MboxImage = selectedEntry.MboxImage;
                    ExecEntry.ShowResultTextBox = selectedEntry.ShowResultTextBox;
                }
            }
        }
    }
}
