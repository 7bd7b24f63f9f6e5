// Replaces: OpenProtocolInterpreter (NuGet package, not served here), class DataField:
// one data field of an Open Protocol message (2-digit prefix, fixed width, padding).
// Written from the callers in ControllerCore766 and GuideMaster and the public description
// of the Open Protocol frame.
using System;
using System.Globalization;
using OpenProtocolInterpreter.Converters;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// A data field: at <see cref="Index"/> (absolute position in the message) stands the 2-digit
    /// field number (field id + 1) when <see cref="HasPrefix"/>, then <see cref="Size"/> characters
    /// of value, padded with <see cref="PaddingChar"/> as <see cref="PaddingOrientation"/> says.
    /// </summary>
    public class DataField
    {
        /// <summary>
        /// Where the padding goes. RightAligned and LeftPadded put it on the left (numbers),
        /// LeftAligned and RightPadded put it on the right (texts).
        /// </summary>
        public enum PaddingOrientations
        {
            RightAligned,
            LeftAligned,
            LeftPadded,
            RightPadded,
        }

        /// <summary>Padding used by fields declared without one: spaces on the right.</summary>
        internal const char DEFAULT_PADDING_CHAR = ' ';
        internal const PaddingOrientations DEFAULT_PADDING_ORIENTATION = PaddingOrientations.RightPadded;

        /// <summary>Field id (the prefix sent is id + 1, two digits).</summary>
        internal int Field { get; }

        /// <summary>Absolute position of the field (of its prefix, if it has one) in the message.</summary>
        internal int Index { get; }

        /// <summary>Width of the value in characters (without the prefix).</summary>
        internal int Size { get; }

        internal bool HasPrefix { get; }
        internal char PaddingChar { get; }
        internal PaddingOrientations PaddingOrientation { get; }

        /// <summary>
        /// The value as set, or as read from a message (then with its padding, exactly as received).
        /// </summary>
        public string Value { get; private set; }

        public DataField(int field, int index, int size, bool hasPrefix)
            : this(field, index, size, DEFAULT_PADDING_CHAR, DEFAULT_PADDING_ORIENTATION, hasPrefix)
        {
        }

        public DataField(int field, int index, int size, char paddingChar, PaddingOrientations paddingOrientation, bool hasPrefix)
        {
            Field = field;
            Index = index;
            Size = size;
            PaddingChar = paddingChar;
            PaddingOrientation = paddingOrientation;
            HasPrefix = hasPrefix;
            Value = string.Empty;
        }

        //------------------------------------------------------------------------------------------
        public void SetValue(string value)
        {
            Value = value ?? string.Empty;
        }

        /// <summary>
        /// Sets the value through a converter.
        /// </summary>
        public void SetValue<T>(IValueConverter<T> converter, T value)
        {
            SetValue(converter.Convert(value));
        }

        /// <summary>
        /// Reads the value through a converter.
        /// </summary>
        public T GetValue<T>(IValueConverter<T> converter)
        {
            return converter.Convert(Value);
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// The value padded (or cut) to <see cref="Size"/> characters.
        /// </summary>
        internal string PaddedValue()
        {
            string v = Value ?? string.Empty;
            if (v.Length > Size)
                return v.Substring(0, Size);
            switch (PaddingOrientation)
            {
                case PaddingOrientations.RightAligned:
                case PaddingOrientations.LeftPadded:
                    return v.PadLeft(Size, PaddingChar);
                default:
                    return v.PadRight(Size, PaddingChar);
            }
        }

        /// <summary>
        /// The field as it goes into the message: 2-digit prefix (field id + 1) and padded value.
        /// </summary>
        internal string Pack()
        {
            string prefix = HasPrefix ? (Field + 1).ToString("D2", CultureInfo.InvariantCulture) : string.Empty;
            return prefix + PaddedValue();
        }

        /// <summary>
        /// Reads the value of this field from a message at <see cref="Index"/>; a message that ends
        /// inside the field gives what is there.
        /// </summary>
        internal void Parse(string package)
        {
            int start = Index + (HasPrefix ? 2 : 0);
            if (start >= package.Length)
            {
                Value = string.Empty;
                return;
            }
            Value = package.Substring(start, Math.Min(Size, package.Length - start));
        }

        public override string ToString() => Value;
    }
}
