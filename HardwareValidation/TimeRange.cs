/*
 * Describes selectable durations as a unit and a count. Three shared preset lists supply the
 * choices: Name holds the display label, and Selected marks the entry chosen at start, which is
 * the unlimited entry for ranges and the Count 0 entry for tolerance and warning. GetTimeSpan
 * turns an entry into a fixed TimeSpan, using 31-day months and 365-day years rather than calendar
 * arithmetic.
 */
using System;
using System.Collections.Generic;

namespace HardwareValidation
{
    public class TimeRange
    {
        /// <summary>
        /// Days, Weeks, Months and Years have fixed day factors in GetTimeSpan; Individual and
        /// Unlimited have none.
        /// </summary>
        public enum CountType
        {
            Days,
            Weeks,
            Months,
            Years,
            Individual,
            Unlimited,
        }

        public string Name { get; set; }
        public CountType Type { get; set; }
        /// <summary>
        /// Count is multiplied by the unit's day factor in int arithmetic before the TimeSpan is
        /// built, so a negative Count yields a negative span.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// The preset lists are static, so setting Selected on one of their entries changes it for
        /// every user of that list.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// calculate a timespan from the timerange type and count
        /// </summary>
        /// <returns>the timespan</returns>
        public TimeSpan GetTimeSpan()
        {
            // For example, Weeks with Count 4 gives 28 days, Months with Count 3 gives 93 days,
            // and Years with Count 2 gives 730 days. Adding these to a date can therefore differ
            // from adding calendar months or years.
            switch (Type)
            {
                case CountType.Days:
                    return new TimeSpan(Count, 0, 0, 0);
                case CountType.Weeks:
                    return new TimeSpan(Count * 7, 0, 0, 0);
                case CountType.Months:
                    return new TimeSpan(Count * 31, 0, 0, 0);
                case CountType.Years:
                    return new TimeSpan(Count * 365, 0, 0, 0);
            }

            // Individual and Unlimited fall through to a zero span, and the Count 0 presets also
            // produce zero, so a zero result does not tell these cases apart.
            return new TimeSpan(0);
        }

        /// <summary>
        /// the list of possible values for the time range
        /// </summary>
        public static List<TimeRange> rangeList = new List<TimeRange>()
        {
            // appearing on top of the dropdown box
            new TimeRange() { Name = "1 Woche", Type = CountType.Weeks,  Count = 1, },
            new TimeRange() { Name = "2 Wochen", Type = CountType.Weeks, Count = 2, },
            new TimeRange() { Name = "4 Wochen", Type = CountType.Weeks, Count = 4, },

            new TimeRange() { Name = "3 Monate", Type = CountType.Months, Count = 3, },
            new TimeRange() { Name = "6 Monate", Type = CountType.Months, Count = 6, },
            new TimeRange() { Name = "9 Monate", Type = CountType.Months, Count = 9, },

            new TimeRange() { Name = "1 Jahr", Type = CountType.Years, Count = 1, },
            new TimeRange() { Name = "2 Jahre", Type = CountType.Years, Count = 2, },
            new TimeRange() { Name = "3 Jahre", Type = CountType.Years, Count = 3, },

            new TimeRange() { Name = "individuell", Type = CountType.Individual, Count = 0, },

            new TimeRange() { Name = "unbegrenzt", Type = CountType.Unlimited, Count = 0, Selected = true, },
        };

        /// <summary>
        /// the list of possible values for the expire extension time
        /// </summary>
        public static List<TimeRange> toleranceList = new List<TimeRange>()
        {
            new TimeRange() { Name = "keine", Type = CountType.Weeks, Count = 0, Selected = true, },
            new TimeRange() { Name = "1 Woche", Type = CountType.Weeks, Count = 1, },
            new TimeRange() { Name = "2 Wochen", Type = CountType.Weeks, Count = 2, },
            new TimeRange() { Name = "4 Wochen", Type = CountType.Weeks, Count = 4, },
            new TimeRange() { Name = "6 Wochen", Type = CountType.Weeks, Count = 6, },
            new TimeRange() { Name = "8 Wochen", Type = CountType.Weeks, Count = 8, },
            new TimeRange() { Name = "10 Wochen", Type = CountType.Weeks, Count = 10, },
            new TimeRange() { Name = "12 Wochen", Type = CountType.Weeks, Count = 12, },
            new TimeRange() { Name = "15 Wochen", Type = CountType.Weeks, Count = 15, },
        };

        /// <summary>
        /// the list of possible values for the expire warn time
        /// </summary>
        public static List<TimeRange> warnList = new List<TimeRange>()
        {
            new TimeRange() { Name = "keine", Type = CountType.Weeks, Count = 0, Selected = true, },
            new TimeRange() { Name = "1 Woche", Type = CountType.Weeks, Count = 1, },
            new TimeRange() { Name = "2 Wochen", Type = CountType.Weeks, Count = 2, },
            new TimeRange() { Name = "4 Wochen", Type = CountType.Weeks, Count = 4, },
            new TimeRange() { Name = "8 Wochen", Type = CountType.Weeks, Count = 8, },
            new TimeRange() { Name = "12 Wochen", Type = CountType.Weeks, Count = 12, },
        };


    }
}
