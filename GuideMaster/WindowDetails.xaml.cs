/*
 * Shows execution details in a window whose position, size and state persist in
 * Global.settings.Window2Dims, and whose raw/standard mode persists in RawDetails. The constructor
 * restores these settings. The event handlers write geometry back, save the details text to a
 * file, and switch the output mode. The content itself is owned by Global.detailWindow: this class
 * only asks it to clear, return its text or change mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolteLor;
using MyDebug;
using System.IO;
using OpenProtocolInterpreter.Communication;

namespace GuideMaster
{
    public partial class WindowDetails : Window
    {
        #region Constructor
        public WindowDetails()
        {
            InitializeComponent();
            if (Global.settings.Window2Dims != null)
            {
                Left = Global.settings.Window2Dims.left;
                Top = Global.settings.Window2Dims.top;
                Width = Global.settings.Window2Dims.width;
                Height = Global.settings.Window2Dims.height;
                // A saved minimized state opens as Normal, so the window is visible when shown.
                WindowState = (Global.settings.Window2Dims.state == WindowState.Minimized) ? WindowState.Normal : Global.settings.Window2Dims.state;
            }
            RawCheckBox.IsChecked = Global.settings.RawDetails;
            // A saved position far off screen (either coordinate below -10000) is moved to 10,10
            // so the window can be reached.
            if ((Left < -10000) || (Top < -10000))
            {
                Left = 10;
                Top = 10;
            }
        }
        #endregion Constructor

        #region events

        /// <summary>
        /// Closing by the user unticks the menu checkbox and clears the setting, so both show the
        /// window as closed. A close through Details.Close (program end) keeps the setting.
        /// </summary>
        private void Window2_Closed(object sender, EventArgs e)
        {
            if (Global.detailWindow.windowDetails != this)
                return;
            Global.menuSettings.ShowDetailsCheckBox.IsChecked = false;
            Global.settings.ShowDetailWindow = false;
        }

        private void WindowDetails_Changed(object sender, EventArgs e)
        {
            Window win = (Window)sender;
            // The state is always stored, but the geometry only in Normal state, so maximizing
            // keeps the last normal size and position for the next start.
            Global.settings.Window2Dims.state = win.WindowState;
            if (win.WindowState == WindowState.Normal)
            {
                Global.settings.Window2Dims.left = (int)win.Left;
                Global.settings.Window2Dims.top = (int)win.Top;
                Global.settings.Window2Dims.width = (int)(win.Width);
                Global.settings.Window2Dims.height = (int)win.Height;
                // This keeps the text 40 units narrower than the window, e.g. a width of 800 gives
                // a MaxWidth of 760.
                MyTextBlock.MaxWidth = Global.settings.Window2Dims.width - 40;
            }
        }

        private void ClearDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            Global.detailWindow.Clear();
        }

        private void SaveDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved when Global.CheckPro returns false.
            if (!Global.CheckPro())
                return;
            string details = Global.detailWindow.GetProtocol();
            // The suggested file name reflects the current mode, e.g. "Execution-Details-raw" when
            // raw details are on.
            string path = FileDialog.GetFileNameFromDialogSave("Save Execution-Details", FileDialog.StdSuffix.Text, "Execution-Details" + ((Global.settings.RawDetails)?"-raw":""), null);
            // A cancelled dialog (empty path) or empty details writes no file. A write failure is
            // only logged to MyDbg.
            if (!string.IsNullOrEmpty(path))
            {
                if (!string.IsNullOrEmpty(details))
                {
                    try
                    {
                        File.WriteAllText(path, details);
                    }
                    catch (Exception ex)
                    {
                        MyDbg.WriteLine($"Save Execution-Details to '{path}' failed {ex}");
                    }
                }
            }
        }

        private void RawCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            Global.settings.RawDetails = box.IsChecked.Value;
            // Unchecked selects the standard output mode.
            Global.detailWindow.SetOutputMode(box.IsChecked.Value ? Details.OutputMode.Raw : Details.OutputMode.Std);
        }
        #endregion events

    }
}
