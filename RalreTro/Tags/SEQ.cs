/*
 * String tag passed to the base with MaxLen 16.
 */
namespace RalreTro.Tags
{
    public class SEQ : VxTag
    {
        public const int MaxLen = 16;
        public SEQ() { }
        public SEQ(string s) : base(s, MaxLen) { }
    }
}
