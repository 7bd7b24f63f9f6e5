using AlredorBasics;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteLor
{
    /// <summary>
    /// Text box that parses "H:MM", "H.MM" or am/pm forms into Hour and Minute and tints invalid
    /// text pink.
    /// </summary>
    public class TimeTextBox : System.Windows.Controls.TextBox
    {
        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public string Time
        {
            get => GetTime();
            set => SetTime(value);
        }
        public bool TimeIsValid { get; private set; }

        public event EventHandler<EventArgs> TimeChanged;
        private bool NotifyOnTimeChanged { get; set; }

        public TimeTextBox() { }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            NotifyOnTimeChanged = true;
            TextChanged += TimeTextBox_TextChanged;
            PreviewTextInput += TimeTextBox_PreviewTextInput;
            PreviewKeyDown += TimeTextBox_PreviewKeyDown;
        }

        private string GetTime()
        {
            return $"{Hour:D2}:{Minute:D2}";
        }

        private void SetTime(string value)
        {
            // A value set in code raises no TimeChanged; only user edits do.
            NotifyOnTimeChanged = false;
            Text = value;
            ParseTime();
            NotifyOnTimeChanged = true;
        }

        private void TimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handler.TimeOnly(sender, e);
        }

        private void TimeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TimeTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ParseTime();
        }

        private void ParseTime()
        {
            bool pm = Text.Contains("pm", StringComparison.CurrentCultureIgnoreCase);
            // Splitting on 'a' and 'p' leaves "m" as a third part for am/pm, e.g. "7:30pm" gives
            // "7", "30", "m".
            string[] t = Text.Split(new char[] { '.', ':', 'a', 'p' });
            if (t.Length >= 2 && t.Length <= 3)
            {
                if (t.Length != 3 || t[2] == "m")
                {
                    int hour = Parser.ParseInt(t[0]);
                    // With an am/pm suffix 12 counts as 0, then "pm" adds 12, so "12:00pm" is noon.
                    if (t.Length == 3 && hour == 12) hour = 0;
                    hour += pm ? 12 : 0;
                    int min = Parser.ParseInt(t[1]);
                    // Empty hour or minute parts are rejected, e.g. ":30".
                    if (t[0] != "" && t[1] != "" && hour <= 23 && min <= 59)
                    {
                        Hour = hour;
                        Minute = min;
                        TimeIsValid = true;
                        Background = Brushes.Transparent;
                        SendTimeChanged();
                        return;
                    }
                }
            }
            Hour = Minute = 0;
            TimeIsValid = false;
            // Empty text counts as invalid but is not highlighted.
            Background = Text == "" ? Brushes.Transparent : Brushes.LightPink;
            SendTimeChanged();
        }

        private void SendTimeChanged()
        {
            if (TimeChanged != null && NotifyOnTimeChanged)
            {
                var e = new EventArgs();
                TimeChanged(this, e);
            }
        }
    }
}
