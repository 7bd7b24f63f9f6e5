// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class Header:
// the 20-character header that starts every Open Protocol message.
// Written from the callers in ControllerCore766 and GuideMaster and the public description
// of the Open Protocol frame.
using System;
using System.Globalization;
using System.Text;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// Header of an Open Protocol message, always 20 ASCII characters:
    /// length (4), MID (4), revision (3), no-ack flag (1), station id (2), spindle id (2),
    /// sequence number (2), number of message parts (1), message part number (1).
    /// </summary>
    public class Header
    {
        /// <summary>Number of characters of the header.</summary>
        internal const int HEADER_LENGTH = 20;

        /// <summary>Length of the whole message (header and data, without the NUL terminator).</summary>
        public int Length { get; set; }

        /// <summary>Message id.</summary>
        public int Mid { get; set; }

        /// <summary>Revision of the message; 0 on the wire (spaces) counts as revision 1.</summary>
        public int Revision { get; set; }

        /// <summary>True when the receiver shall not acknowledge the message.</summary>
        internal bool NoAckFlag { get; set; }

        /// <summary>Station id, 2 digits; 0 is sent as spaces.</summary>
        public int StationID { get; set; }

        /// <summary>Spindle id, 2 digits; 0 is sent as spaces.</summary>
        public int SpindleID { get; set; }

        /// <summary>Sequence number, 2 digits; 0 is sent as spaces.</summary>
        internal int SequenceNumber { get; set; }

        /// <summary>Number of message parts, 1 digit; 0 is sent as a space.</summary>
        internal int NumberOfMessages { get; set; }

        /// <summary>Message part number, 1 digit; 0 is sent as a space.</summary>
        internal int MessageNumber { get; set; }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// The header as its 20 characters.
        /// </summary>
        internal string Pack()
        {
            var sb = new StringBuilder(HEADER_LENGTH);
            sb.Append(Digits(Length, 4));
            sb.Append(Digits(Mid, 4));
            sb.Append(Digits(Revision > 0 ? Revision : 1, 3));
            sb.Append(NoAckFlag ? '1' : '0');
            sb.Append(OptionalDigits(StationID, 2));
            sb.Append(OptionalDigits(SpindleID, 2));
            sb.Append(OptionalDigits(SequenceNumber, 2));
            sb.Append(OptionalDigits(NumberOfMessages, 1));
            sb.Append(OptionalDigits(MessageNumber, 1));
            return sb.ToString();
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Reads a header from the first 20 characters of a message.
        /// </summary>
        internal static Header Parse(string package)
        {
            if (package == null || package.Length < HEADER_LENGTH)
                throw new ArgumentException($"Open Protocol message shorter than {HEADER_LENGTH} characters", nameof(package));

            return new Header
            {
                Length = ReadInt(package, 0, 4),
                Mid = ReadInt(package, 4, 4),
                Revision = Math.Max(1, ReadInt(package, 8, 3)),
                NoAckFlag = package[11] == '1',
                StationID = ReadInt(package, 12, 2),
                SpindleID = ReadInt(package, 14, 2),
                SequenceNumber = ReadInt(package, 16, 2),
                NumberOfMessages = ReadInt(package, 18, 1),
                MessageNumber = ReadInt(package, 19, 1),
            };
        }

        public override string ToString() => Pack();

        //------------------------------------------------------------------------------------------
        private static string Digits(int value, int size)
        {
            string s = value.ToString(CultureInfo.InvariantCulture).PadLeft(size, '0');
            return s.Length > size ? s.Substring(s.Length - size) : s;
        }

        private static string OptionalDigits(int value, int size) => value == 0 ? new string(' ', size) : Digits(value, size);

        private static int ReadInt(string package, int index, int size)
        {
            string s = package.Substring(index, size).Trim();
            return s.Length == 0 ? 0 : int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
