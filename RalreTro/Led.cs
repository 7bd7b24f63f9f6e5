using AlredorBasics;
using System;
using System.Collections.Generic;

namespace RalreTro
    {
    public class LedChangedEventArgs : EventArgs
        {
        public Led.Status From { get; set; }
        public Led.Status To { get; set; }
        }

    public class Led
        {
        private readonly DelegateString delegateLedChange;
        private readonly DelegateObjectString delegateLedChange2;
        private readonly object delegateLedObject;

        private WatchDog transferWatchDog;
        private const int transferMilliSeconds = 150;

        private WatchDog tighteningWatchDog;
        private const int tighteningMilliSeconds = 2000;

        public event EventHandler<LedChangedEventArgs> LedChanged;

        public enum Status
            {
            None = 0,
            Try,
            Tcp,
            Xml,
            Fail,
            Transfer,
            TighteningPending,
            TighteningActive,
            TighteningIo,
            TighteningNio,
            }
        private Status mode;
        public Status Mode
            {
            get => mode;
            set
                {
                // Transfer and the IO/NIO results are always re-applied, even when already set, so
                // each transfer restarts the 150 ms flash timer and each result is shown again
                // after the 2 s dimming.
                if (mode == Status.Transfer || mode == Status.TighteningIo || mode == Status.TighteningNio || mode != value)
                    {
                    var oldValue = mode;
                    mode = value;
                    // Every Status must have an entry in ledColors, or the lookup throws.
                    Color = ledColors[mode];
                    delegateLedChange?.Invoke(Color);
                    delegateLedChange2?.Invoke(delegateLedObject, Color);

                    if (mode == Status.Transfer)
                        {
                        transferWatchDog.Restart();
                        }

                    // IO/NIO results are shown for 2 s and then dimmed by the watchdog.
                    if (mode == Status.TighteningNio || mode == Status.TighteningIo)
                        {
                        tighteningWatchDog.Restart();
                        }

                    var args = new LedChangedEventArgs() { From = oldValue, To = value };
                    LedChanged?.Invoke(this, args);
                    }
                }
            }
        public string Color { get; private set; }
        readonly Dictionary<Status, string> ledColors = new Dictionary<Status, string>
            {
                {Status.None, "DarkOliveGreen"},
                {Status.Try, "Orange"},
                {Status.Tcp, "Yellow"},
                {Status.Xml, "Lime"},
                {Status.Fail, "Red"},
                {Status.Transfer, "Yellow"},
                {Status.TighteningPending, "LightSeaGreen"},
                {Status.TighteningActive,"Cyan"},
                {Status.TighteningIo, "Lime"},
                {Status.TighteningNio, "Red"},
            };
        public Led( object ellipse, DelegateObjectString change )
            {
            delegateLedObject = ellipse;
            delegateLedChange2 = change;

            // Both timers share the one callback and only turn the lamp colour back to None. Mode
            // itself stays at the old status, so setting that status again (apart from Transfer
            // and the IO/NIO results) raises no event.
            transferWatchDog = new WatchDog( "LED-Timer", transferMilliSeconds, WatchDogTimedOut, false );
            tighteningWatchDog = new WatchDog( "LED-Timer", tighteningMilliSeconds, WatchDogTimedOut, false );
            }

        /// <summary>
        /// resets a transfer LED after a set period of time
        /// </summary>
        private void WatchDogTimedOut()
            {
            // Only the displayed colour is reset here; no LedChanged event is raised.
            string color = ledColors[Status.None];
            delegateLedChange?.Invoke( color );
            delegateLedChange2?.Invoke( delegateLedObject, color );
            }


        public delegate void DelegateString( string s );
        public delegate void DelegateObjectString( object o, string s );
        }
    }
