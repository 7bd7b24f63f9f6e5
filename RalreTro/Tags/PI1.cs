/*
 * String tag passed to the base with MaxLen 32.
 */
namespace RalreTro.Tags
{
    public class PI1 : VxTag
    {
        public const int MaxLen = 32;
        public PI1() { }
        public PI1(string s) : base(s, MaxLen) { }
    }
}
