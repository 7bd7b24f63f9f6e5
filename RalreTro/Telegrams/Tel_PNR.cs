using RalreTro.Tags;

namespace RalreTro.Telegrams
{
    /// <summary>
    /// One-way telegram that carries only the protocol version.
    /// </summary>
    public class Tel_PNR : VxTelegram
    {
        public Tel_PNR() : base(VxHeader.MessageType.RequestWithoutReply)
        {
            // The frame already carries the PNR, so only the frame is built.
            AddXml();
        }
    }
}
