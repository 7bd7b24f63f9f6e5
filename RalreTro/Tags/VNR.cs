/*
 * String tag with MaxLen 16 that sets AutoNotifyMain in both constructors.
 */
namespace RalreTro.Tags
{
    public class VNR : VxTag
    {
        public const int MaxLen = 16;

        public VNR()
        { AutoNotifyMain = true; }

        public VNR(string version) : base(version, MaxLen)
        { AutoNotifyMain = true; }
    }
}
