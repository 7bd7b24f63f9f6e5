using System;
using System.Text;

namespace RalreTro
    {
    /// <summary>
    /// The 32-byte header in front of every XML telegram. All fields are ASCII decimal digits,
    /// right-aligned and filled with '0':
    ///   bytes  0..3   MID  telegram number 1..9999 (Constants.maxMidCount)
    ///   bytes  4..11  SIZ  length in bytes of the XML part that follows the header
    ///   bytes 12..15  REV  xml revision, "0201" for new devices, "0021" for old ones
    ///   bytes 16..17  TYP  message type (MessageType)
    ///   bytes 18..19  COD  reply code (ErrorCode)
    ///   bytes 20..31  reserved, sent as '0'
    /// </summary>
    public class VxHeader
        {
        public const int Size = 32;

        /// <summary>
        /// revision sent with every telegram of this side
        /// </summary>
        public const int defaultRevision = 201;

        //----------------------------------------------------------------------------------------
        // field positions within the header
        private const int posMID = 0;
        private const int lenMID = 4;
        private const int posSIZ = 4;
        private const int lenSIZ = 8;
        private const int posREV = 12;
        private const int lenREV = 4;
        private const int posTYP = 16;
        private const int lenTYP = 2;
        private const int posCOD = 18;
        private const int lenCOD = 2;

        /// <summary>
        /// TYP field; the GuideMaster names are the same codes under another name
        /// </summary>
        public enum MessageType
            {
            RequestWithReply = 10,
            ReplyMessage = 11,
            RequestWithoutReply = 20,
            KeepAliveMessage = 31,

            M10_Request = RequestWithReply,
            M11_Response = ReplyMessage,
            M31_KeepAlive = KeepAliveMessage,
            Command = RequestWithReply,
            }

        /// <summary>
        /// COD field of a reply; the parser's names are the same codes under another name
        /// </summary>
        public enum ErrorCode
            {
            c00_ok = 0,
            c01_invalidMid = 1,
            c04_internalXmlError = 4,
            c05_auskesselXmlVersion = 5,
            c99_other = 99,

            XmlSyntaxError = c04_internalXmlError,
            XmlVersionError = c05_auskesselXmlVersion,
            }

        public int MID { get; set; }
        public int SIZ { get; set; }
        public int REV { get; set; } = defaultRevision;
        public MessageType TYP { get; set; }
        public ErrorCode COD { get; set; } = ErrorCode.c00_ok;

        public VxHeader()
            {
            }

        public VxHeader( MessageType type )
            {
            TYP = type;
            }

        /// <summary>
        /// the 32 header bytes built from the current field values
        /// </summary>
        public byte[] Data
            {
            get
                {
                string s = MID.ToString( "D4" )
                         + SIZ.ToString( "D8" )
                         + REV.ToString( "D4" )
                         + ((int)TYP).ToString( "D2" )
                         + ((int)COD).ToString( "D2" );
                return Encoding.ASCII.GetBytes( s.PadRight( Size, '0' ) );
                }
            }

        /// <summary>
        /// reads the fields from the first 32 bytes of the given data
        /// </summary>
        /// <returns>false if there are less than 32 bytes or a field is no decimal number</returns>
        public bool ParseData( byte[] data )
            {
            if (data == null || data.Length < Size)
                {
                return false;
                }

            if (!GetField( data, posMID, lenMID, out int mid ) ||
                !GetField( data, posSIZ, lenSIZ, out int siz ) ||
                !GetField( data, posREV, lenREV, out int rev ) ||
                !GetField( data, posTYP, lenTYP, out int typ ) ||
                !GetField( data, posCOD, lenCOD, out int cod ))
                {
                return false;
                }

            MID = mid;
            SIZ = siz;
            REV = rev;
            TYP = (MessageType)typ;
            COD = (ErrorCode)cod;
            return true;
            }

        private static bool GetField( byte[] data, int pos, int len, out int value )
            {
            value = 0;
            for (int i = pos; i < pos + len; i++)
                {
                if (data[i] < '0' || data[i] > '9')
                    {
                    return false;
                    }
                value = value * 10 + (data[i] - '0');
                }
            return true;
            }

        public override string ToString() => $"MID: {MID}, SIZ: {SIZ}, REV: {REV}, TYP: {(int)TYP}, COD: {(int)COD}";
        }
    }
