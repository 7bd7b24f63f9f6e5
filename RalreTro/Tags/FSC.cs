/*
 * Result string tag; the bool constructor stores "IO" for true and "NIO" for false, which fits
 * MaxLen 3.
 */
namespace RalreTro.Tags
{
    public class FSC : VxTag
    {
        public const int MaxLen = 3;

        public FSC() { }
        public FSC(bool io) : this(io ? "IO" : "NIO") { }
        public FSC(string s) : base(s, MaxLen) { }
    }
}
