/*
 * Keeps two timestamped, colored communication logs: a readable standard one and a raw one holding
 * packed messages or command strings. The public Append methods prefix each line with a direction
 * marker and hand it to AppendInternal, which stamps it and calls UpdateLive. UpdateLive rebuilds
 * the open window's text block through queued dispatcher calls. The output mode, taken from
 * settings or set later, chooses which list is drawn and which one GetProtocol returns. Open must
 * create the window before anything is drawn. Close drops the reference before closing.
 */
using TalriZo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace GuideMaster
{
    /// <summary>
    /// One log entry; its text already ends with a newline and carries the full time header.
    /// </summary>
    public class ColoreTextLine
    {
        public string text;
        public SolidColorBrush color;

        public ColoreTextLine(SolidColorBrush color, string text)
        {
            this.text = text;
            this.color = color;
        }
    }

    public class Details
    {
        public WindowDetails windowDetails;

        private SolidColorBrush colorStd = Brushes.Black;
        private SolidColorBrush colorStart = Brushes.Brown;
        private SolidColorBrush colorSend = Brushes.Blue;
        private SolidColorBrush colorReceive = Brushes.DarkSlateGray;
        private SolidColorBrush colorError = Brushes.Red;
        private SolidColorBrush colorOkay = Brushes.Green;
                
        /// <summary>
        /// Shared by both lists and reset whenever either list receives its first line. Example:
        /// std starts at 10:00:00, then the first raw line comes at 10:00:05; a std line at
        /// 10:00:07 shows 00:02.000.
        /// </summary>
        private DateTime startTime;
        private OutputMode outputMode;
        private List<ColoreTextLine> stdLines;
        private List<ColoreTextLine> rawLines;

        public Details ()
        {
            // The initial mode follows the RawDetails setting.
            outputMode = Global.settings.RawDetails ? OutputMode.Raw : OutputMode.Std;
            stdLines = new List<ColoreTextLine>();
            rawLines = new List<ColoreTextLine>();
        }
        public void SetOutputMode(OutputMode mode)
        {
            outputMode = mode;
            // ShowText redraws only while a window is open; otherwise the new mode simply applies
            // at the next Open.
            ShowText();
        }
        public void Open()
        {
            windowDetails = new WindowDetails();
            // Button state is set before Show, so the window appears matching the stored lines.
            EnableDisableButtons();
            windowDetails.Show();
            ShowText();
        }
        public void Close()
        {
            if (windowDetails != null)
            {
                // The reference is dropped first, so the window's Closed handler sees that this
                // close was asked for here (program end, settings box) and not by the user.
                WindowDetails window = windowDetails;
                windowDetails = null;
                window.Close();
            }
        }
        /// <summary>
        /// Concatenates the texts of the currently shown list. Each entry ends with a newline,
        /// giving one line per entry; an empty list yields an empty string.
        /// </summary>
        public string GetProtocol()
        {
            var lines = outputMode == OutputMode.Std ? stdLines : rawLines;
            var p = new System.Text.StringBuilder();
            foreach (var item in lines)
            {
                p.Append(item.text);
            }
            return p.ToString();
        }
        private void EnableDisableButtons ()
        {
            // Only the standard list is counted, so the buttons stay disabled when only raw lines
            // exist.
            if (stdLines.Count == 0)
            {
                DisableButtons();
                return;
            }
            EnableButtons();
        }
        private void EnableButtons()
        {
            // Both buttons are toggled together, keyed on the save button's current state.
            if (windowDetails != null && (!windowDetails.SaveDetailsButton.IsEnabled))
            {
                windowDetails.SaveDetailsButton.IsEnabled = true;
                windowDetails.ClearDetailsButton.IsEnabled = true;
            }
        }
        private void DisableButtons()
        {
            if (windowDetails != null && windowDetails.SaveDetailsButton.IsEnabled)
            {
                windowDetails.SaveDetailsButton.IsEnabled = false;
                windowDetails.ClearDetailsButton.IsEnabled = false;
            }
        }
        private void ShowText ()
        {
            if (windowDetails != null)
            {
                UpdateLive();
            }
        }        
        public void Clear ()
        {
            stdLines.Clear();
            rawLines.Clear();
            if (windowDetails != null)
            {
                // The window is copied locally so the queued lambda still targets it even if Close
                // nulls the field first.
                var window = windowDetails;
                window.MyTextBlock.Dispatcher.BeginInvoke(
                new DetailDelegate(() =>
                {
                    window.MyTextBlock.Text = "";
                    var inlineCollection = window.MyTextBlock.Inlines;
                    inlineCollection.Clear();
                }));
                // Queues a redraw of the now empty list, which also disables the buttons.
                UpdateLive();
            }
        }

        public void AppendStart(string text, SolidColorBrush color = null)
        {
            AppendInternal(stdLines, "# " + text, color != null ? color : colorStart);
        }
        public void AppendSend (StwCommand cmd, GmTool tool)
        {            
            // %1 becomes the command name and %2 the tool serial number.
            AppendSend(Global.GetLoc("Details_SendingCommand").Replace("%1", cmd.Name).Replace("%2", tool.SerNum.ToString()));
            // Only on a BaseStation connection is the raw line prefixed with the serial number.
            AppendSendRaw((Global.currentConnectionType == ConnectionType.BaseStation ? tool.SerNum.ToString(): "") + cmd.CommandString);
        }
        public void AppendSend(OpenProtocolInterpreter.Mid mid, SolidColorBrush color = null)
        {
            string extraInfo = "";
            if (mid == null)
                return;
            // Open Protocol MIDs 0004 and 0005 override any color the caller gave, using the error
            // and okay colors.
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.Communication.Mid0004.MID)
                color = colorError;
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.Communication.Mid0005.MID)
                color = colorOkay;
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.ParameterSet.Mid0018.MID)
            {
                OpenProtocolInterpreter.ParameterSet.Mid0018 mid0018 = (OpenProtocolInterpreter.ParameterSet.Mid0018)mid;
                extraInfo = " " + mid0018.ParameterSetId;
            }
            // The MID is padded to four digits (18 becomes "0018") and followed by its name and
            // any extra info.
            AppendSend(Global.GetLoc("Details_SendingMid") + " " + mid.HeaderData.Mid.ToString("D4") + " " + ControllerCore766.MidNames.GetName(mid.HeaderData.Mid) + extraInfo, color != null ? color : colorSend);
            // The raw line holds the packed message wrapped in single quotes.
            AppendSendRaw("'" + mid.Pack() + "'");
        }
        public void AppendSend(string text, SolidColorBrush color = null)
        {
            AppendInternal(stdLines, "> " + text, color != null ? color : colorSend);
        }
        private void AppendSendRaw(string text, SolidColorBrush color = null)
        {
            AppendInternal(rawLines, "> " + text, color != null ? color : colorSend);
        }
        public void AppendReceive (StwCommand cmd, GmTool tool, bool success)
        {
            AppendReceive(Global.GetLoc("Details_ReceivedCommand").Replace("%1", cmd.Name) + " " + Global.GetLocBool(success));
            AppendReceiveRaw((Global.currentConnectionType == ConnectionType.BaseStation? tool.SerNum.ToString() :"") + cmd.ResultString);
        }
        public void AppendReceive(OpenProtocolInterpreter.Mid mid, SolidColorBrush color = null)
        {
            string extraInfo = "";
            if (mid == null)
                return;
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.Communication.Mid0004.MID)
                color = colorError;
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.Communication.Mid0005.MID)
                color = colorOkay;
            if (mid.HeaderData.Mid == OpenProtocolInterpreter.Tightening.Mid0061.MID)
            {
                OpenProtocolInterpreter.Tightening.Mid0061 mid0061 = (OpenProtocolInterpreter.Tightening.Mid0061)mid;
                // For MID 0061, the parameter set id and batch counter are added to the readable
                // line.
                extraInfo = ": ParameterSetId " + mid0061.ParameterSetId + ", BatchCounter " + mid0061.BatchCounter;
            }            
            AppendReceive(Global.GetLoc("Details_ReceivedMid") + " " + mid.HeaderData.Mid.ToString("D4") + " " + ControllerCore766.MidNames.GetName(mid.HeaderData.Mid) + extraInfo, color!=null? color : colorReceive);
            AppendReceiveRaw("'" + mid.Pack() + "'");
        }
        public void AppendReceive(string text, SolidColorBrush color = null)
        {            
            AppendInternal(stdLines, "< " + text, color != null ? color : colorReceive);
        }
        private void AppendReceiveRaw(string text, SolidColorBrush color = null)
        {
            AppendInternal(rawLines, "< " + text, color != null ? color : colorReceive);
        }
        public void Append(string text, SolidColorBrush color=null)
        {            
            // Plain notes go only to the standard list, in black unless a color is passed.
            AppendInternal(stdLines, "    " + text, color!=null? color: colorStd);
        }  
        private void AppendInternal (List<ColoreTextLine> lineList, string text, SolidColorBrush color)
        {
            string head;
            DateTime now = DateTime.Now;
            if (lineList.Count == 0)
            {
                startTime = now;
            }
            // Delta is measured from startTime.
            TimeSpan delta = now.Subtract(startTime);
            head = now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "   ";
            // The format shows minutes, seconds and milliseconds without hours, so an elapsed time
            // of 1:02:03 prints as 02:03.000.
            head = head + delta.ToString(@"mm\:ss\.fff") + "   ";
            head += text;
            // Example result: "05.03.2024 14:03:07.250   01:02.250   > text" plus a newline.
            lineList.Add(new ColoreTextLine(color, head + Environment.NewLine));
            // Every append redraws the entire visible list.
            UpdateLive();
        }
        public void UpdateLive ()
        {
            if (windowDetails == null)
                return;
            // The list is picked when the call is made; the queued lambdas read its line objects
            // later on the UI thread.
            var myList = outputMode == OutputMode.Std ? stdLines : rawLines;
            var window = windowDetails;
            // The calls are queued in order: clear, one add per line, then scroll and button
            // update. Because they share a priority, they run in that sequence.
            window.MyTextBlock.Dispatcher.BeginInvoke(
                new DetailDelegate(() =>
                {
                    var inlineCollection = window.MyTextBlock.Inlines;
                    inlineCollection.Clear();
                }));            
            // One dispatcher call per line, so the cost of each redraw grows with the log's
            // length.
            foreach (var line in myList)
            {
                window.MyTextBlock.Dispatcher.BeginInvoke(
                    new DetailDelegate(() =>
                    {
                        var inlineCollection = window.MyTextBlock.Inlines;
                        var run = new Run(line.text);
                        run.Foreground= line.color;
                        inlineCollection.Add(run);
                    }));
            }
            window.MyTextBlock.Dispatcher.BeginInvoke(
                new DetailDelegate(() => 
                {
                    window.MyScrollViewer.ScrollToEnd();
                    // Runs on the UI thread after all lines are added, so the button state
                    // reflects the lists at that moment.
                    EnableDisableButtons();
                }));            
        }
        /// <summary>
        /// The parameterless delegate type handed to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void DetailDelegate();
        /// <summary>
        /// Std selects the readable list, Raw the packed-message list.
        /// </summary>
        public enum OutputMode
        {
            Std,
            Raw
        }
    }
}
