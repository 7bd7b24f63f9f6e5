using SolteLor;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for MenuSettings_Export.xaml:
    /// automatic export of results and executed sequences (folder, format, file name pattern) and
    /// the keyboard input of results into another program.
    /// </summary>
    public partial class MenuSettings_Export : UserControl
    {
        private readonly bool initDone;

        #region Constructor

        public MenuSettings_Export()
        {
            InitializeComponent();

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContext = Global.settings;

            KeyboardFormat.Text = Global.settings.KeyboardFormat ?? "";
            Program_TextBox.Text = Global.settings.KeyboardProgram ?? "";
            KeyboardSendType_ComboBox.SelectedIndex = (int)Global.settings.KeyboardSendType;
            KeyboardOptions_TextBlock.Text = string.Join("  ", KeyboardSend.formatKeys);
            PatternOptions_TextBlock.Text = FileNameCreator.GetOptionsText();

            initDone = true;
            UpdateFileNames();
        }
        #endregion

        #region File names

        /// <summary>
        /// Builds the file name creator for an export, filled with what is known here: the
        /// execution number (E) and the serial number of the connected device (S).
        /// Returns null if the pattern holds an unknown placeholder; with showError the error is
        /// shown in a message box. Runs on execution threads too, so it touches no controls.
        /// </summary>
        public FileNameCreator HandleFileFormat(bool showError, FileNameCreator.AutoExportTypes type, string suffix, string pattern, string name)
        {
            var fnc = new FileNameCreator(type, (suffix ?? "").TrimStart('.'), pattern, name);
            var sequence = Global.menuExecution?.currentExecutionSequence;
            if (sequence != null)
                fnc.Values["E"] = sequence.UniqueExecutionId.ToString();
            if (!string.IsNullOrEmpty(Global.currentDeviceHardwareId))
                fnc.Values["S"] = Global.currentDeviceHardwareId;

            string error = fnc.Error;
            if (error != null)
            {
                MyDebug.MyDbg.WriteLine($"HandleFileFormat({type}): {error}");
                if (showError)
                    MsgBoxDialog.MsgBox.ShowError(error);
                return null;
            }
            return fnc;
        }

        /// <summary>
        /// Shows an example file name (or the pattern error) under each pattern.
        /// </summary>
        public void UpdateFileNames()
        {
            if (!initDone)
                return;

            AutoExportExample_TextBlock.Text = GetExample(FileNameCreator.AutoExportTypes.Result,
                Settings.GetSuffix(Global.settings.AutoExportFormat), AutoExportPattern_TextBox.Text, "Tightening");
            AutoExportExampleSeq_TextBlock.Text = GetExample(FileNameCreator.AutoExportTypes.AutoExportSequence,
                "xml", AutoExportPatternSeq_TextBox.Text, "Sequence");
            AutoExportExamplePdf_TextBlock.Text = GetExample(FileNameCreator.AutoExportTypes.AutoExportSequence,
                "pdf", AutoExportPatternPdf_TextBox.Text, "Sequence");
        }

        private static string GetExample(FileNameCreator.AutoExportTypes type, string suffix, string pattern, string name)
        {
            var fnc = new FileNameCreator(type, (suffix ?? "").TrimStart('.'), pattern, name);
            return fnc.Error ?? fnc.Example;
        }

        private void Pattern_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateFileNames();
        }

        private void SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            string which = (string)((FrameworkElement)sender).Tag;
            TextBox textBox = which switch
            {
                "Seq" => AutoExportFolderSeq_TextBox,
                "Pdf" => AutoExportFolderPdf_TextBox,
                _ => AutoExportFolder_TextBox
            };

            var dialog = new Microsoft.Win32.OpenFolderDialog();
            if (!string.IsNullOrEmpty(textBox.Text))
                dialog.InitialDirectory = textBox.Text;
            if (dialog.ShowDialog() != true)
                return;

            // The binding writes the folder into the settings.
            textBox.Text = dialog.FolderName;
        }
        #endregion

        #region Keyboard

        private void KeyboardSendType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initDone || KeyboardSendType_ComboBox.SelectedIndex < 0)
                return;
            Global.settings.KeyboardSendType = (Settings.KeyboardSendTypes)KeyboardSendType_ComboBox.SelectedIndex;
        }

        private void KeyboardFormat_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!initDone)
                return;
            Global.settings.KeyboardFormat = KeyboardFormat.Text;
        }

        /// <summary>
        /// KeyboardSend reads the target from the settings, so it is stored at once (also when
        /// the program picker fills the box).
        /// </summary>
        private void Program_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!initDone)
                return;
            Global.settings.KeyboardProgram = Program_TextBox.Text;
        }

        private void SelectProgram_Click(object sender, RoutedEventArgs e)
        {
            Global.keyboardWindows.Open();
        }
        #endregion
    }
}
