/*
 * Content control placed inside a message box for one execution dialog entry. It is its own
 * DataContext, so its XAML can bind to ExecDialogEntry. Pressing Enter closes the box once the
 * input text box has reached its line limit. The owner sets CloseBoxAction after construction; if
 * it is not set, Enter at the limit is still swallowed, but nothing closes.
 */
using MyDebug;
using System;
using System.Windows;

using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Controls;

namespace SolteLor.ExecutionDialog
{
    public partial class ExecDialog : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public ExecutionDialogEntry ExecDialogEntry { get; }

        readonly bool initActive;
        public Action CloseBoxAction { get; set; }

        public ExecDialog(ExecutionDialogEntry executionDialogEntry)
        {
            ExecDialogEntry = executionDialogEntry;

            initActive = true;
            // DataContext is set before InitializeComponent, so bindings resolve against this
            // control from the start.
            DataContext = this;

            InitializeComponent();
            initActive = false;
        }


        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // With MaxLines 1, any Enter closes the box. With MaxLines 3, Enter closes it only
            // once three lines exist; otherwise the key passes through to the TextBox.
            if (e.Key == Key.Enter && tb.LineCount >= tb.MaxLines)
            {
                e.Handled = true;
                CloseBoxAction?.Invoke();
            }
        }

        private void InputTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string text = tb.Text;
            // The text is swapped for a single space, laid out, and then restored, so the TextBox
            // goes through a layout pass before it shows its loaded text.
            tb.Text = " ";
            tb.UpdateLayout();
            tb.Text = text;
        }

    }
}
