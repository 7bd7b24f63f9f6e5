// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class Mid:
// the base of every Open Protocol message (header, data fields per revision, Pack/Parse).
// Written from the callers in ControllerCore766 and GuideMaster and the public description
// of the Open Protocol frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// An Open Protocol message: the 20-character <see cref="HeaderData"/> and the data fields
    /// registered per revision. A message of revision r carries the fields of revisions 1..r.
    /// <see cref="Pack"/> gives the frame without the NUL terminator; <see cref="Parse(string)"/>
    /// reads one (a trailing NUL is ignored).
    /// </summary>
    public abstract class Mid
    {
        private readonly Dictionary<int, List<DataField>> _fieldsByRevision;

        /// <summary>The header; never null.</summary>
        public Header HeaderData { get; }

        protected Mid(int mid, int revision)
        {
            HeaderData = new Header { Mid = mid, Revision = revision };
            _fieldsByRevision = RegisterDatafields() ?? new Dictionary<int, List<DataField>>();
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Key = revision, value = the fields that revision adds, in message order.
        /// </summary>
        protected virtual Dictionary<int, List<DataField>> RegisterDatafields()
        {
            return new Dictionary<int, List<DataField>>();
        }

        /// <summary>
        /// The field registered under <paramref name="revision"/> with id <paramref name="field"/>.
        /// Fields of every registered revision are there, whatever revision the message has.
        /// </summary>
        protected DataField GetField(int revision, int field)
        {
            if (!_fieldsByRevision.TryGetValue(revision, out var fields))
                throw new ArgumentOutOfRangeException(nameof(revision), $"MID {HeaderData.Mid} has no fields for revision {revision}");
            var dataField = fields.FirstOrDefault(f => f.Field == field);
            if (dataField == null)
                throw new ArgumentOutOfRangeException(nameof(field), $"MID {HeaderData.Mid} revision {revision} has no field {field}");
            return dataField;
        }

        /// <summary>
        /// The fields a message of the current revision carries, in message order.
        /// </summary>
        private protected IEnumerable<DataField> ActiveFields()
        {
            int revision = Math.Max(1, HeaderData.Revision);
            return _fieldsByRevision.Where(kv => kv.Key <= revision).OrderBy(kv => kv.Key).SelectMany(kv => kv.Value);
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// The frame as text, without the NUL terminator. The length in the header is set to the
        /// length of the frame.
        /// </summary>
        public virtual string Pack()
        {
            return BuildPackage(PackData(Header.HEADER_LENGTH));
        }

        /// <summary>
        /// The frame as ASCII bytes, without the NUL terminator.
        /// </summary>
        public virtual byte[] PackBytes()
        {
            return Encoding.ASCII.GetBytes(Pack());
        }

        /// <summary>
        /// The registered fields of the current revision, each at its index (gaps become spaces).
        /// </summary>
        private protected string PackData(int start)
        {
            var sb = new StringBuilder();
            foreach (var field in ActiveFields())
            {
                int pos = start + sb.Length;
                if (field.Index > pos)
                    sb.Append(' ', field.Index - pos);
                sb.Append(field.Pack());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Header (with the length set) followed by <paramref name="data"/>.
        /// </summary>
        private protected string BuildPackage(string data)
        {
            HeaderData.Length = Header.HEADER_LENGTH + data.Length;
            return HeaderData.Pack() + data;
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Reads a frame into this message: the header (revision included) and the fields of
        /// revisions 1..revision. A trailing NUL terminator is ignored.
        /// </summary>
        public virtual Mid Parse(string package)
        {
            package = TrimTerminator(package);
            ProcessHeader(package);
            foreach (var field in ActiveFields())
                field.Parse(package);
            return this;
        }

        /// <summary>
        /// Takes header values from a frame.
        /// </summary>
        private protected void ProcessHeader(string package)
        {
            var header = Header.Parse(package);
            if (header.Mid != HeaderData.Mid)
                throw new FormatException($"Frame of MID {header.Mid} parsed as MID {HeaderData.Mid}");
            HeaderData.Length = header.Length;
            HeaderData.Revision = header.Revision;
            HeaderData.NoAckFlag = header.NoAckFlag;
            HeaderData.StationID = header.StationID;
            HeaderData.SpindleID = header.SpindleID;
            HeaderData.SequenceNumber = header.SequenceNumber;
            HeaderData.NumberOfMessages = header.NumberOfMessages;
            HeaderData.MessageNumber = header.MessageNumber;
        }

        private protected static string TrimTerminator(string package)
        {
            return (package ?? string.Empty).TrimEnd('\0');
        }

        public override string ToString()
        {
            return $"MID {HeaderData.Mid:D4} rev {HeaderData.Revision}";
        }
    }
}
