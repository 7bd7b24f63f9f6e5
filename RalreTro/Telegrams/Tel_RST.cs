/*
 * Request-without-reply telegram whose container holds PNR followed by one RST.
 */
using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    public class Tel_RST : VxTelegram
    {
        public Tel_RST() : base(VxHeader.MessageType.RequestWithoutReply)
        {
            AddTag(new RST());
        }
    }
}
