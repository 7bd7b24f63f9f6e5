/*
 * String tag with MaxLen 32; PID adds it only when pi2 is non-null.
 */
namespace RalreTro.Tags
{
    public class PI2 : VxTag
    {
        public const int MaxLen = 32;
        public PI2() { }
        public PI2(string s) : base(s, MaxLen) { }
    }
}
