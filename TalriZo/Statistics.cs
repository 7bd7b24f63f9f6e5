/*
 * Holds four settable integer counters that start at zero, and nothing in this class updates them.
 */
namespace TalriZo
{
    public class Statistics
    {
        public int Calls { get; set; }
        public int Okay { get; set; }
        public int Fail { get; set; }
        public int Retry { get; set; }

    }
}
