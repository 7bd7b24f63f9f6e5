/*
 * Message text tag, passed to the base with MaxLen 64.
 */
namespace RalreTro.Tags
{
    public class MGT : VxTag
    {
        public const int MaxLen = 64;
        public MGT() { }
        public MGT(string text) : base(text, MaxLen) { }
    }
}
