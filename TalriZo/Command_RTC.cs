/*
 * Sets the device clock from a DateTime or reads it back, exchanging time as Unix seconds. The get
 * parser keeps both the raw seconds and a local DateTime. A set succeeds only on an exact "OK" and
 * clears both values.
 */
using System;
using System.Linq;

namespace TalriZo
{
    public class Command_RTC
        : AlredorCommand, IAlredorCommand
    {
        public int UnixTimeValue { get; private set; }
        public DateTime Date { get; private set; }

        public Command_RTC(SerialCore serialCore) : base(serialCore)
        {
            CommandString = Name;
        }


        public Command_RTC(SerialCore serialCore, DateTime dateTime) : this(serialCore)
        {
            // DateTimeOffset applies the local offset to a Local or Unspecified DateTime, so the
            // seconds sent count from the epoch in UTC.
            CommandString = Name + "," + new DateTimeOffset(dateTime).ToUnixTimeSeconds().ToString(); // seconds since 1/1/1970
        }


        protected override bool ParseResultFromSet(string result)
        {
            // Cleared so that a set does not leave a time from an earlier read.
            UnixTimeValue = 0;
            Date = DateTime.MinValue;

            return (ResultString == "OK");
        }


        protected override bool ParseResultFromGet(string result)
        {
            // Replies shorter than five characters are rejected before any parsing.
            if (result.Length < 5) return false;

            //Unix time(epoch time).Time elapsed from the00: 00: 00 on January 1, 1970, UTC + 0.Example,1399514269
            int value;
            if (int.TryParse(result, out value))
            {
                UnixTimeValue = value;
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


                // Seconds are added to the UTC epoch and then converted to local time. For
                // example, 86400 gives one day after the epoch.
                this.Date = epoch.AddSeconds(UnixTimeValue).ToLocalTime();

                return true;
            }
            return false;
        }
    }
}
