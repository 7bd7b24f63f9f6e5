/*
 * Request-with-reply telegram carrying one TOL tag. Each constructor forwards the released flag
 * and, when given, the channel and force flag to the matching TOL constructor.
 */
using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    public class Tel_TOL : VxTelegram
    {
        public Tel_TOL(bool released) : base(VxHeader.MessageType.RequestWithReply)
        {
            AddTag(new TOL(released));
        }

        public Tel_TOL(bool released, int channel) : base(VxHeader.MessageType.RequestWithReply)
        {
            AddTag(new TOL(released, channel));
        }

        public Tel_TOL(bool released, int channel, bool force) : base(VxHeader.MessageType.RequestWithReply)
        {
            AddTag(new TOL(released, channel, force));
        }
    }
}
