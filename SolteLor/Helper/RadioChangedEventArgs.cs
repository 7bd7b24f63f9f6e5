/*
 * Carries the previous and the new index of a radio selection change.
 */
using System;
using System.Windows;

namespace SolteLor.Helper
{
    public class RadioChangedEventArgs : EventArgs
    {
        public RadioChangedEventArgs(int from, int to)
        {
            this.From = from;
            this.To = to;
        }
        public int From { set; get; }
        public int To { set; get; }
    }
}
