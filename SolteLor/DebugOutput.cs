/*
 * Keeps a bounded history of coloured text lines and mirrors it into a DebugWindow's text block as
 * one coloured Run per line, queuing display changes on the window's dispatcher. CustomAppend
 * turns a ConsoleColor into a brush, and AppendInternal stores the line, trims the oldest entry
 * and, unless paused, queues the new Run. UpdateLive rebuilds the whole display from the stored
 * list and runs after Open, Clear and SetMaxLines. The remaining properties pass through to the
 * window's controls, and WinInfo saves or restores its geometry as one semicolon-separated string.
 */
using MyDebug;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor
{
    public class DebugOutput
    {
        public Brush BackgroundColor
        {
            get => DbgWindow.MyScrollViewer.Background;
            set => DbgWindow.MyScrollViewer.Background = value;
        }
        public string WindowTitle
        {
            get => DbgWindow.Title;
            set => DbgWindow.Title = value;
        }
        public string SelectText
        {
            get => (string)DbgWindow.Select_Label.Content;
            set => DbgWindow.Select_Label.Content = value;
        }
        public string ClearText
        {
            get => (string)DbgWindow.Clear_Button.Content;
            set => DbgWindow.Clear_Button.Content = value;
        }
        private List<DebugLine> lineList;
        /// <summary>
        /// Upper bound for lineList; because AppendInternal trims before adding, the list can hold
        /// maxLines + 1 entries, e.g. 201 with the default 200.
        /// </summary>
        private int maxLines;

        /// <summary>
        /// While true, new lines are still stored in lineList but not queued for display; they
        /// appear the next time UpdateLive rebuilds the text block.
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Invoked by DebugWindow when the user closes it, after the window has been hidden.
        /// </summary>
        public Action WindowClosed { get; set; }
        private DebugWindow DbgWindow { get; set; }
        public bool WindowOpen { get; set; }
          

        /// <summary>
        /// Format is Left;Top;Width;Height;WindowState as int;IsVisible, e.g.
        /// "50;50;400;300;0;True". The setter ignores null, resets to 50/50/400/300 Normal for a
        /// string without ';', applies a string with six or more fields, and leaves the window
        /// unchanged for one with fewer.
        /// </summary>
        public string WinInfo
        {
            get => DbgWindow.Left + ";" + DbgWindow.Top + ";" + DbgWindow.Width + ";" + DbgWindow.Height
                + ";" + (int)DbgWindow.WindowState + ";" + DbgWindow.IsVisible;
            set
            {
                if (value != null)
                {
                    if (!value.Contains(';'))
                    {
                        DbgWindow.Left = 50;
                        DbgWindow.Top = 50;
                        DbgWindow.Width = 400;
                        DbgWindow.Height = 300;
                        DbgWindow.WindowState = System.Windows.WindowState.Normal;
                    }

                    var strList = value.Split(';');
                    if (strList.Length >= 6)
                    {
                        DbgWindow.Left = AlredorBasics.Parser.ParseDouble(strList[0]);
                        DbgWindow.Top = AlredorBasics.Parser.ParseDouble(strList[1]);
                        DbgWindow.Width = AlredorBasics.Parser.ParseDouble(strList[2]);
                        DbgWindow.Height = AlredorBasics.Parser.ParseDouble(strList[3]);
                        DbgWindow.WindowState = (System.Windows.WindowState)AlredorBasics.Parser.ParseInt(strList[4]);
                        WindowOpen = AlredorBasics.Parser.ParseBoolInt(strList[5]);
                    }
                }
            }
        }

        public DebugOutput() : this(200)
        {
        }

        System.Windows.Media.SolidColorBrush colorStd = System.Windows.Media.Brushes.Black;

        public DebugOutput(int maxLines)
        {
            // The window is created here but stays hidden until Open; being a WPF Window, it must
            // be constructed on an STA thread.
            DbgWindow = new DebugWindow(this);

            lineList = new List<DebugLine>();
            this.maxLines = maxLines;
        }

        public void Open()
        {
            DbgWindow.OpenWindow();
            UpdateLive();
        }

        public void Close() => DbgWindow.CloseWindow();

        public void Clear()
        {
            lineList.Clear();
            if (DbgWindow == null) return;
            // These two lines touch the text block directly, so Clear must be called on the
            // window's UI thread; UpdateLive then queues a further clear.
            DbgWindow.MyTextBlock.Text = "";
            DbgWindow.MyTextBlock.Inlines.Clear();
            UpdateLive();
        }

        public void EmptyLine() => CustomAppend(ConsoleColor.White, "");

        /// <summary>
        /// Trims from the front: with 500 stored lines and lines = 200, the oldest 300 are removed
        /// and the new first line is replaced by the truncation marker before a full redraw. A
        /// limit at or above the current count only stores the new limit.
        /// </summary>
        public void SetMaxLines(int lines)
        {
            MyDbg.WriteLine(ConsoleColor.DarkCyan, $"SetMaxLines({lines})");
            maxLines = lines;
            if (lineList.Count <= lines) return;
            var linesToDelete = lineList.Count - lines;
            MyDbg.WriteLine(ConsoleColor.DarkCyan, $"  linesToDelete: {linesToDelete}");
            lineList.RemoveRange(0, linesToDelete);
            SetLineListTruncated();
            UpdateLive();
        }

        public const ConsoleColor ConsoleColor_Orange = (ConsoleColor)30;

        public void CustomAppend(ConsoleColor color, string text)
        {
            // Built on every call; any color without an entry, such as DarkRed, falls back to
            // LightSlateGray.
            var consoleColorMap = new Dictionary<ConsoleColor, System.Windows.Media.SolidColorBrush>
            {
                { ConsoleColor.White, System.Windows.Media.Brushes.White },
                { ConsoleColor.Black, System.Windows.Media.Brushes.Gray },
                { ConsoleColor.Blue, System.Windows.Media.Brushes.DodgerBlue },
                { ConsoleColor.Red, System.Windows.Media.Brushes.Red },
                { ConsoleColor.Cyan, System.Windows.Media.Brushes.Cyan },
                { ConsoleColor.DarkCyan, System.Windows.Media.Brushes.DarkCyan },
                { ConsoleColor.Magenta, System.Windows.Media.Brushes.HotPink },
                { ConsoleColor.DarkGray, System.Windows.Media.Brushes.DarkGray },
                { ConsoleColor.Green, System.Windows.Media.Brushes.LightGreen },
                { ConsoleColor.Yellow, System.Windows.Media.Brushes.Yellow },
                { ConsoleColor_Orange, System.Windows.Media.Brushes.Orange }
            };

            if (!consoleColorMap.TryGetValue(color, out var msgBrush)) msgBrush = System.Windows.Media.Brushes.LightSlateGray;

            Append(text, msgBrush);
        }


        private void Append(string text, System.Windows.Media.SolidColorBrush color = null)
        {
            AppendInternal(text, (color == null) ? colorStd : color);
        }

        private void AppendInternal(string text, System.Windows.Media.SolidColorBrush color)
        {
            // Trimming happens before the add: with maxLines 200 and 201 entries, the oldest is
            // dropped, then the new first entry is overwritten by the truncation marker, so one
            // more real line is lost to the marker.
            if (lineList.Count > maxLines)
            {
                lineList.RemoveAt(0);
                SetLineListTruncated();
            }
            var appendedLine = new DebugLine(color, text + System.Environment.NewLine);
            lineList.Add(appendedLine);

            if (DbgWindow == null) return;

            if (IsPaused == false)
            {
                try
                {
                    // BeginInvoke queues the work and returns, so appending works from any thread;
                    // the catch only sees errors raised while queuing, not those inside the
                    // delegate.
                    DbgWindow.MyTextBlock.Dispatcher.BeginInvoke(new DebugDelegate(delegate ()
                    {
                        // Mirrors the list trimming on the display: the oldest Run is removed,
                        // then the new first Run is swapped for a truncation marker by inserting
                        // after it and removing it.
                        if (DbgWindow.MyTextBlock.Inlines.Count > maxLines)
                        {
                            var inline = DbgWindow.MyTextBlock.Inlines.FirstInline;
                            DbgWindow.MyTextBlock.Inlines.Remove(inline);

                            inline = DbgWindow.MyTextBlock.Inlines.FirstInline;
                            var dbgLineFirst = GetTruncateLine();
                            DbgWindow.MyTextBlock.Inlines.InsertAfter(inline, new System.Windows.Documents.Run(dbgLineFirst.text) { Foreground = dbgLineFirst.color });
                            DbgWindow.MyTextBlock.Inlines.Remove(inline);
                        }

                        DbgWindow.MyTextBlock.Inlines.Add(new System.Windows.Documents.Run(appendedLine.text) { Foreground = appendedLine.color });
                        DbgWindow.MyScrollViewer.ScrollToEnd();
                    }));
                }
                catch (Exception ex)
                {
                    MyDbg.WriteLine($"Exception while output to debugWindow: {ex}");
                }
            }
        }

        private DebugLine GetTruncateLine()
        {
            return new DebugLine(System.Windows.Media.Brushes.Orange, "<<< older texts truncated, see debug file for more >>>" + System.Environment.NewLine);
        }

        private void SetLineListTruncated()
        {
            if (lineList.Count <= 0) return;
            lineList[0] = GetTruncateLine();
        }

        private void UpdateLive()
        {
            if (DbgWindow == null) return;

            // The clear, one add per line and the final scroll are queued at the same priority, so
            // the dispatcher runs them in this order and the clear never wipes lines added after
            // it.
            DbgWindow.MyTextBlock.Dispatcher.BeginInvoke(new DebugDelegate(delegate ()
            {
                DbgWindow.MyTextBlock.Inlines.Clear();
            }));

            foreach (var line in lineList)
            {
                if (line != null)
                {
                    // Each queued delegate captures its own foreach variable, so every Run gets
                    // the text and color of its own line.
                    DbgWindow.MyTextBlock.Dispatcher.BeginInvoke(new DebugDelegate(delegate ()
                    {
                        DbgWindow.MyTextBlock.Inlines.Add(new System.Windows.Documents.Run(line.text) { Foreground = line.color });
                    }));
                }
            }

            DbgWindow.MyTextBlock.Dispatcher.BeginInvoke(new DebugDelegate(delegate ()
            {
                DbgWindow.MyScrollViewer.ScrollToEnd();
            }));
        }

        private delegate void DebugDelegate();
    }
}
