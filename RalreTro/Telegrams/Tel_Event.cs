/*
 * Request-with-reply telegram whose EVT tag is added once in the constructor; AddToEvt nests
 * further tags inside that EVT rather than placing them beside it.
 */
using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    public class Tel_Event : VxTelegram
    {
        private readonly EVT evt;

        public Tel_Event() : base(VxHeader.MessageType.RequestWithReply)
        {
            evt = new EVT();
            AddTag(evt);
        }

        public void AddToEvt(VxTag element)
        {
            evt.AddElement(element);
        }
    }
}
