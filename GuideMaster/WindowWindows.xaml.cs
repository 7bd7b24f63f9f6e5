/*
 * Lets the user pick a running program, listed by Global.keyboardSend, as the target in the export
 * settings. The selected row's window title or file name is written into Program_TextBox as
 * %T="..." or %p="...", and the window is then closed through Global.keyboardWindows.
 */
using SolteLor;
using System.Windows;
using System.Windows.Controls;
using SolteLor.Helper;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for WindowWindows.xaml
    /// </summary>
    public partial class WindowWindows : Window
    {
        public WindowWindows()
        {
            InitializeComponent();
            UpdateList();
        }

        private void UpdateList_Click(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        private void UpdateList()
        {
            // The list is refilled before it is rebound, so each refresh shows the programs
            // running at that moment.
            Global.keyboardSend.FillProgramList();
            DataGridHelper.SetItemsSource(DataGridPrograms, Global.keyboardSend.programList);
            RefreshButtons();
        }

        private void DataGridPrograms_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            RefreshButtons();
        }
        
        private void RefreshButtons()
        {
            // Both take buttons stay disabled until a row is selected (SelectedIndex is -1 when
            // none is).
            bool isenabled = (DataGridPrograms.SelectedIndex >= 0);
            TakeTitle_Button.IsEnabled = isenabled;
            TakeProgram_Button.IsEnabled = isenabled;
        }

        private void TakeTitle_Click(object sender, RoutedEventArgs e)
        {
            RunningProgram program = (RunningProgram)DataGridPrograms.SelectedItem;
            // Guards against a click with no selected row.
            if (program == null)
                return;
            // For example, a window titled Editor produces %T="Editor".
            Global.menuSettings.ExportSettings.Program_TextBox.Text = @"%T=""" + program.WindowTitle + @"""";
            Global.keyboardWindows.Close();
        }

        private void TakeProgram_Click(object sender, RoutedEventArgs e)
        {
            RunningProgram program = (RunningProgram)DataGridPrograms.SelectedItem;
            if (program == null)
                return;
            // For example, a file name app.exe produces %p="app.exe".
            Global.menuSettings.ExportSettings.Program_TextBox.Text = @"%p=""" + program.FileName + @"""";
            Global.keyboardWindows.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Global.keyboardWindows.Close();
        }
    }
}
