/*
 * String tag with MaxLen 16 that sets AutoNotifyMain in both constructors.
 */
namespace RalreTro.Tags
{
    public class SBZ : VxTag
    {
        public const int MaxLen = 16;

        public SBZ()
        { AutoNotifyMain = true; }

        public SBZ(string s) : base(s, MaxLen)
        { AutoNotifyMain = true; }
    }
}
