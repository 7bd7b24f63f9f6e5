/*
 * String tag passed to the base with MaxLen 32.
 */
namespace RalreTro.Tags
{
    public class PRT : VxTag
    {
        public const int MaxLen = 32;
        public PRT() { }
        public PRT(string s) : base(s, MaxLen) { }
    }
}
