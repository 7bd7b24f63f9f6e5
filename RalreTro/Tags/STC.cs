/*
 * String tag passed to the base with MaxLen 16.
 */
namespace RalreTro.Tags
{
    public class STC : VxTag
    {
        public const int MaxLen = 16;
        public STC() { }
        public STC(string s) : base(s, MaxLen) { }
    }
}
