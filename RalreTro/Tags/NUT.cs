/*
 * String tag limited to one character by MaxLen.
 */
namespace RalreTro.Tags
{
    public class NUT : VxTag
    {
        public const int MaxLen = 1;
        public NUT() { }
        public NUT(string nut) : base(nut, MaxLen) { }
    }
}
