// Replaces the maker's base library (class ExtensionMethods of StwBasics / AlredorBasics), which is
// not available. Written from the callers in the parts; only the members they call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
//==========================================================================================================================================
namespace AlredorBasics
{
	public static partial class ExtensionMethods
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// Makes CR and LF visible for logs ("&lt;CR&gt;", "&lt;LF&gt;"); null gives "".
		/// </summary>
		public static string Crlf(this string s)
		{
			if (s == null)
			{
				return "";
			}
			return s.Replace("\r", "<CR>").Replace("\n", "<LF>");
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Removes all CR and LF; null stays null.
		/// </summary>
		public static string NoCrlf(this string s)
		{
			if (s == null)
			{
				return null;
			}
			return s.Replace("\r", "").Replace("\n", "");
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Calls action for every item.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
			{
				action(item);
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Hex dump of all characters, e.g. "41 42 0D" (4 digits above 0xFF); null gives "".
		/// </summary>
		public static string Hex(this string s)
		{
			return ToHexString(s, s == null ? 0 : s.Length);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Hex dump of the first maxChars characters, "..." appended when the text is longer.
		/// </summary>
		public static string ToHexString(this string s, int maxChars)
		{
			if (s == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			int count = Math.Min(Math.Max(maxChars, 0), s.Length);
			for (int i = 0; i < count; i++)
			{
				if (i > 0)
				{
					sb.Append(' ');
				}
				int c = s[i];
				sb.Append(c.ToString(c > 0xFF ? "X4" : "X2", CultureInfo.InvariantCulture));
			}
			if (count < s.Length)
			{
				sb.Append(" ...");
			}
			return sb.ToString();
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Time stamp usable in a file name: "yyyy-MM-dd_HH-mm-ss", with "-fff" for milliseconds.
		/// </summary>
		public static string ToFileName(this DateTime time, bool withMilliseconds = false)
		{
			string format = "yyyy-MM-dd_HH-mm-ss" + (withMilliseconds ? "-fff" : "");
			return time.ToString(format, CultureInfo.InvariantCulture);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Text filter: a filter in double quotes must equal the value exactly, any other filter
		/// must be contained in the value (case ignored).
		/// </summary>
		public static bool QuoteCompare(this string filter, string value)
		{
			if (String.IsNullOrEmpty(filter))
			{
				return true;
			}
			if (value == null)
			{
				return false;
			}
			if (filter.Length >= 2 && filter[0] == '"' && filter[filter.Length - 1] == '"')
			{
				return value == filter.Substring(1, filter.Length - 2);
			}
			return value.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Cuts the text to n characters, the last one being "…" when something was cut.
		/// </summary>
		public static string LeftWithEllipsis(this string s, int n)
		{
			if (s == null || s.Length <= n)
			{
				return s;
			}
			return s.Left(n - 1) + "…";
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Number of (non-overlapping) occurrences of part in s.
		/// </summary>
		public static int Count(this string s, string part)
		{
			if (String.IsNullOrEmpty(s) || String.IsNullOrEmpty(part))
			{
				return 0;
			}
			int count = 0;
			int index = s.IndexOf(part, StringComparison.Ordinal);
			while (index >= 0)
			{
				count++;
				index = s.IndexOf(part, index + part.Length, StringComparison.Ordinal);
			}
			return count;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Writes the text as one line to the trace output (the base library cannot use MyDebug).
		/// </summary>
		public static void WriteLine(this string s)
		{
			Trace.WriteLine(s);
		}
	}
}
