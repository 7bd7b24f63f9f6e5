/*
 * String tag with MaxLen 16 that sets AutoNotifyMain whichever constructor runs.
 */
namespace RalreTro.Tags
{
    public class SNR : VxTag
    {
        public const int MaxLen = 16;

        public SNR()
        { AutoNotifyMain = true; }

        public SNR(string serNum) : base(serNum, MaxLen)
        { AutoNotifyMain = true; }
    }
}
