using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SolteLor
{
    /// <summary>
    /// Shows an error dialog for unhandled exceptions on the dispatcher and app domain, then quits.
    /// </summary>
    public static class UnhandledException
    {
        private static Action quitAction;
        private static Window window;

        public static void Add(Window win, Action quit)
        {
            quitAction = quit;
            window = win;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // App domain exceptions give no short message, so the dialog's first text line is
            // null.
            HandleException("CurrentDomain_UnhandledException", null, e.ExceptionObject.ToString());
        }

        private static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            HandleException("Dispatcher_UnhandledException", e.Exception.Source + ": " + e.Exception.Message, e.Exception.ToString());
        }

        private static void HandleException(string type, string msg, string text)
        {
            string errText = type + ":\n\n" + text;
            MyDebug.MyDbg.WriteLine(errText);

            if (window != null)
            {
                // Invoked through the window's dispatcher so the dialog is built on the UI thread
                // even when the exception came from another thread.
                window.Dispatcher.Invoke(() =>
                {
                    ShowDialog(msg, errText);
                }, DispatcherPriority.Background);
            }
            else
            {
                ShowDialog(msg, errText);
            }

            // The quit action runs right after the dialog is shown; the app stops without waiting
            // for the user unless Show blocks.
            if (quitAction != null)
            {
                quitAction();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private static void ShowDialog(string shortText, string longText)
        {
            MsgBoxDialog.MsgBox box = new MsgBoxDialog.MsgBox(Misc.GetLoc("Misc_Req_InternalError"), MessageBoxButton.OK, MessageBoxImage.Error)
            {
                BorderColor = Brushes.Red,
                BorderThickness = 4,
                ButtonTextOk = Misc.GetLoc("Misc_ExitProgram")
            };

            var tb = box.AddTextBlock(shortText);
            tb.Foreground = Brushes.Red;

            Button detailsButton = box.AddButton(Misc.GetLoc("Misc_Details"));
            // The full text travels in the button's Tag so the click handler needs no shared
            // state.
            detailsButton.Tag = longText;
            detailsButton.Click += Details_Click;
            box.Show();
        }

        private static void Details_Click(object sender, RoutedEventArgs e)
        {
            string text = (sender as Button).Tag as string;
            MsgBoxDialog.MsgBox box = new MsgBoxDialog.MsgBox(null, MessageBoxButton.OK, MessageBoxImage.Error);

            var mainTb = box.SetMainTextBlock(text);
            mainTb.FontSize = 12;
            box.BorderColor = Brushes.Red;
            box.BorderThickness = 4;

            Button saveButton = box.AddButton(Misc.GetLoc("Misc_Save"));
            saveButton.Tag = text;
            saveButton.Click += Save_Click;
            box.Show();
        }

        private static void Save_Click(object sender, RoutedEventArgs e)
        {
            string text = (sender as Button).Tag as string;
            // A cancelled dialog returns no name and nothing is written.
            string fileName = FileDialog.GetFileNameFromDialogSave(Misc.GetLoc("Misc_Save"), FileDialog.StdSuffix.Text, "UnhandledException.txt");
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            File.WriteAllText(fileName, text);
        }
    }
}
