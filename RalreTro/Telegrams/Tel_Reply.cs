/*
 * Reply telegram with no tags; its header carries the error code and, from the public constructor,
 * the mid value.
 */
namespace RalreTro.Telegrams
{
    public class Tel_Reply : VxTelegram
    {
        public VxHeader.ErrorCode Error
        {
            get { return Header.COD; }
            set { Header.COD = value; }
        }

        public Tel_Reply(int mid, VxHeader.ErrorCode cod) : this(cod)
        {
            Header.MID = mid;
        }

        /// <summary>
        /// Private, so every reply is created through the public constructor and therefore gets a
        /// mid.
        /// </summary>
        Tel_Reply(VxHeader.ErrorCode cod) : base(VxHeader.MessageType.ReplyMessage)
        {
            Header.COD = cod;
        }
    }
}
