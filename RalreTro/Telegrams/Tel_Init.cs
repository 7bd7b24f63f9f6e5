/*
 * Request-with-reply telegram. The first AddTag builds the frame and its PNR, so the container
 * ends up holding PNR, RST, LSN, SYN, SDR and PDC in that order.
 */
using System;
using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    public class Tel_Init : VxTelegram
    {
        public Tel_Init() : base(VxHeader.MessageType.RequestWithReply)
        {
            AddTag(new RST());
            AddTag(new LSN(false));
            AddTag(new SYN(DateTime.Now));
            AddTag(new SDR(smg: true, ser: true, spc: true, sal: false, sds: false, snu: true));
            AddTag(new PDC(1, 5));
        }
    }
}
