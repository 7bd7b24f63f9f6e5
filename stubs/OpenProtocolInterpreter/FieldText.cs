// Replaces: nothing of the package's surface; internal helpers of this replacement for the
// messages whose fields change width with the revision or repeat (lists).
using System;
using System.Globalization;
using System.Text;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// Writes fields one after the other: optional 2-digit prefix, then the padded value.
    /// </summary>
    internal class FieldWriter
    {
        private readonly StringBuilder _sb = new StringBuilder();

        internal FieldWriter Number(int prefix, long value, int size)
        {
            return Text(prefix, FieldText.Number(value, size), size);
        }

        internal FieldWriter Text(int prefix, string value, int size)
        {
            if (prefix > 0)
                _sb.Append(prefix.ToString("D2", CultureInfo.InvariantCulture));
            _sb.Append(FieldText.Text(value, size));
            return this;
        }

        internal FieldWriter Raw(string value)
        {
            _sb.Append(value ?? string.Empty);
            return this;
        }

        public override string ToString() => _sb.ToString();
    }

    /// <summary>
    /// Reads fields one after the other from a frame, starting behind the header.
    /// </summary>
    internal class FieldReader
    {
        private readonly string _package;
        private int _pos;

        internal FieldReader(string package, int start = Header.HEADER_LENGTH)
        {
            _package = package;
            _pos = start;
        }

        internal bool AtEnd => _pos >= _package.Length;

        /// <summary>Skips the 2-digit prefix (if <paramref name="prefixed"/>) and returns the value.</summary>
        internal string Text(bool prefixed, int size)
        {
            if (prefixed)
                _pos += 2;
            if (_pos >= _package.Length)
                return string.Empty;
            int n = Math.Min(size, _package.Length - _pos);
            string s = _package.Substring(_pos, n);
            _pos += size;
            return s;
        }

        internal int Number(bool prefixed, int size) => FieldText.ToInt(Text(prefixed, size));

        /// <summary>The rest of the frame.</summary>
        internal string Rest(bool prefixed)
        {
            if (prefixed)
                _pos += 2;
            if (_pos >= _package.Length)
                return string.Empty;
            string s = _package.Substring(_pos);
            _pos = _package.Length;
            return s;
        }
    }

    internal static class FieldText
    {
        /// <summary>Digits padded with '0' on the left (a minus sign kept in front), cut to size.</summary>
        internal static string Number(long value, int size)
        {
            string s = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
            if (value < 0)
                s = "-" + s.PadLeft(size - 1, '0');
            else
                s = s.PadLeft(size, '0');
            return s.Length > size ? s.Substring(s.Length - size) : s;
        }

        /// <summary>Text padded with spaces on the right, cut to size.</summary>
        internal static string Text(string value, int size)
        {
            value = value ?? string.Empty;
            return value.Length > size ? value.Substring(0, size) : value.PadRight(size, ' ');
        }

        internal static int ToInt(string value)
        {
            string s = (value ?? string.Empty).Trim();
            return s.Length == 0 ? 0 : int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
