/*
 * Header-only telegram: no tags are added, so GetDataToSend returns just the header.
 */
namespace RalreTro.Telegrams
{
    public class Tel_KeepAlive : VxTelegram
    {
        public Tel_KeepAlive() : base(VxHeader.MessageType.KeepAliveMessage)
        { }
    }
}
