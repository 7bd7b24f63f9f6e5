/*
 * Shows a collection of execution dialog entries in a data grid, lets the user delete selected
 * rows, and returns one chosen entry. ShowDialog binds the given collection to Entries and passes
 * this control and its grid to CustomDialog.Show, which reports the selected entry and the button
 * result. Entries holds the same collection object the caller passed in, so deleting rows removes
 * those entries from the caller's collection too.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor.ExecutionDialog
{

    public partial class ArchivesDialog : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<ExecutionDialogEntry> _entries;
        public ObservableCollection<ExecutionDialogEntry> Entries
        {
            get { return _entries; }
            set
            {
                // Only a different collection object raises PropertyChanged; assigning the same
                // one again stays silent.
                if (value != _entries)
                {
                    _entries = value;
                    NotifyPropertyChanged("Entries");
                }
            }
        }

        /// <summary>
        /// True only while InitializeComponent runs in the constructor.
        /// </summary>
        readonly bool initActive;


        public ArchivesDialog()
        {
            initActive = true;
            InitializeComponent();
            initActive = false;
        }

        public bool ShowDialog(ObservableCollection<ExecutionDialogEntry> entries, out ExecutionDialogEntry selectedEntry)
        {
            Entries = entries;

            MessageBoxResult result = MsgBoxDialog.CustomDialog.Show<ExecutionDialogEntry>(this, Archives_DataGrid, -1, Entries,
                out selectedEntry);

            // Any result other than OK, such as Cancel, makes this return false.
            return result == MessageBoxResult.OK;

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            List<ExecutionDialogEntry> removeList = new List<ExecutionDialogEntry>();
            // Selected rows are copied into a separate list first, because removing from Entries
            // changes SelectedItems during the loop.
            foreach (object o in Archives_DataGrid.SelectedItems)
            {
                removeList.Add(o as ExecutionDialogEntry);
            }
            foreach (ExecutionDialogEntry entry in removeList)
            {
                Entries.Remove(entry);
            }
        }
    }

}
