/*
 * String tag for a name, passed to the base with MaxLen 16.
 */
namespace RalreTro.Tags
{
    public class USR : VxTag
    {
        public const int MaxLen = 16;
        public USR() { }
        public USR(string name) : base(name, MaxLen) { }
    }
}
