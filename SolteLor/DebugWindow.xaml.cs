/*
 * Code-behind for the window that DebugOutput owns: its buttons, pause toggle and line-limit combo
 * forward to that DebugOutput, and closing is turned into hiding so the same window can be
 * reopened.
 */
using MyDebug;
using AlredorBasics;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
    public partial class DebugWindow : Window
    {
        private DebugOutput debugOutput;

        public int SelectedLinesIndex
        {
            get => MaxLines_Combo.SelectedIndex;
            set => MaxLines_Combo.SelectedIndex = value;
        }

        /// <summary>
        /// Stays true while InitializeComponent runs, so the SelectionChanged raised as XAML sets
        /// the combo's initial selection does not call SetMaxLines.
        /// </summary>
        readonly bool initActive = true;

        public DebugWindow(DebugOutput dbgOutput)
        {
            debugOutput = dbgOutput;

            InitializeComponent();

            initActive = false;
        }

        public void OpenWindow() => Show();
        public void CloseWindow() => Hide();

        private void DebugWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            debugOutput.WindowClosed?.Invoke();
            // Cancelling keeps the Window usable, since WPF will not Show a window again after it
            // has really closed.
            e.Cancel = true;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e) => debugOutput.Clear();
        private void NewLine_Click(object sender, RoutedEventArgs e) => debugOutput.CustomAppend(ConsoleColor.White, "");

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.Primitives.ToggleButton ckb) return;
            debugOutput.IsPaused = ckb.IsChecked.Value;
        }

        private void MaxLinesCombo_Click(object sender, SelectionChangedEventArgs e)
        {
            if (initActive == true) return;

            // Item content must be string text; e.g. "500" calls SetMaxLines(500), while text that
            // is not a number or is "0" is ignored.
            var selectedText = (string)((ComboBoxItem)((ComboBox)sender).SelectedValue).Content;
            bool parsed = int.TryParse(selectedText, out int lines);
            MyDbg.WriteLine($"MaxLinesCombo_Click: '{selectedText}' {parsed} {lines}");
            if ((parsed == false) || (lines == 0)) return;
            debugOutput.SetMaxLines(lines);
        }
    }

}
