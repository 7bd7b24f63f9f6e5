/*
 * Integer channel tag that throws ArgumentOutOfRangeException for any channel outside 0..255; the
 * parameterless path passes 0, which is valid.
 */
using System;

namespace RalreTro.Tags
{
    public class KNR : VxTagInt
    {
        public KNR() : this(0) { }

        public KNR(int channel) : base(channel)
        {
            if (!IsValid(channel))
                throw new ArgumentOutOfRangeException("channel", $"'channel' is {channel}, but must be in [0..255]");
        }

        /// <summary>
        /// The range is inclusive: 0 and 255 pass, while -1 and 256 fail.
        /// </summary>
        public static bool IsValid(int channel)
        {
            return (channel >= 0 && channel <= 255);
        }
    }
}
