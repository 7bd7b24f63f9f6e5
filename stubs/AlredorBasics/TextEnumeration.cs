// Replaces the maker's base library (class TextEnumeration of StwBasics / AlredorBasics), which is
// not available. Written from the callers in the parts; only the members they call.
using System;
using System.Collections.Generic;
using System.Text;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Collects strings and joins them with the separator chosen by the format.
	/// </summary>
	public class TextEnumeration
	{
		/// <summary>
		/// One separator kind, optionally combined with Trim.
		/// </summary>
		[Flags]
		public enum Format
		{
			/// <summary>a line break between the items</summary>
			Newline = 0x02,
			Line = Newline,
			Lines = Newline,
			MultiLine = Newline,
			/// <summary>" " between the items</summary>
			Space = 0x04,
			/// <summary>"|" between the items</summary>
			VerticalBar = 0x08,
			/// <summary>";" between the items</summary>
			CommaOrSemicolon = 0x10,
			/// <summary>CR/LF between the items, empty items left out</summary>
			nonEmptyStringsCrLfSep = 0x20,
			/// <summary>every item is trimmed</summary>
			Trim = 0x100,
		}

		private readonly Format format;
		private readonly List<string> items = new List<string>();

		/// <summary>
		/// The separator is also written after the last item.
		/// </summary>
		public bool AppendSeparatorTextBehind { get; set; }

		//---------------------------------------------------------------------------
		public TextEnumeration(Format format)
		{
			this.format = format;
		}

		//---------------------------------------------------------------------------
		public void Add(string text)
		{
			if (format.HasFlag(Format.Trim) && text != null)
			{
				text = text.Trim();
			}
			if (format.HasFlag(Format.nonEmptyStringsCrLfSep) && String.IsNullOrEmpty(text))
			{
				return;
			}
			items.Add(text);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The items joined by the separator.
		/// </summary>
		public string GetEnumeration()
		{
			string separator = GetSeparator();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(separator);
				}
				sb.Append(items[i]);
			}
			if (AppendSeparatorTextBehind && items.Count > 0)
			{
				sb.Append(separator);
			}
			return sb.ToString();
		}

		//---------------------------------------------------------------------------
		public override string ToString()
		{
			return GetEnumeration();
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The texts joined in the given format.
		/// </summary>
		public static string Join(Format format, string[] texts)
		{
			TextEnumeration te = new TextEnumeration(format);
			foreach (string text in texts)
			{
				te.Add(text);
			}
			return te.GetEnumeration();
		}

		//---------------------------------------------------------------------------
		private string GetSeparator()
		{
			if (format.HasFlag(Format.Newline)) return Environment.NewLine;
			if (format.HasFlag(Format.nonEmptyStringsCrLfSep)) return "\r\n";
			if (format.HasFlag(Format.Space)) return " ";
			if (format.HasFlag(Format.VerticalBar)) return "|";
			if (format.HasFlag(Format.CommaOrSemicolon)) return ";";
			return "";
		}
	}
}
