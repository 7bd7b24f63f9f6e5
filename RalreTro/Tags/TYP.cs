/*
 * String tag with a fixed default text, limited by MaxLen 16.
 */
namespace RalreTro.Tags
{
    public class TYP : VxTag
    {
        public const int MaxLen = 16;

        public TYP() : this("XML-Controller")
        { }

        public TYP(string s) : base(s, MaxLen)
        { }
    }
}
