// Replaces the maker's base library (class ExtensionMethods of StwBasics / AlredorBasics), which is
// not available. Written from the callers in the parts; only the members they call.
using System;
using System.Globalization;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Extension methods for strings, dates and collections.
	/// </summary>
	public static partial class ExtensionMethods
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// The first n characters; the whole string if shorter, "" for n &lt;= 0 or null.
		/// </summary>
		public static string Left(this string s, int n)
		{
			if (s == null || n <= 0)
			{
				return "";
			}
			return n >= s.Length ? s : s.Substring(0, n);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The last n characters; the whole string if shorter, "" for n &lt;= 0 or null.
		/// </summary>
		public static string Right(this string s, int n)
		{
			if (s == null || n <= 0)
			{
				return "";
			}
			return n >= s.Length ? s : s.Substring(s.Length - n);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Long date in the given language (two-letter id such as "de"); current culture if empty.
		/// </summary>
		public static string ToLongDateString(this DateTime date, string language)
		{
			CultureInfo ci = String.IsNullOrEmpty(language) ? CultureInfo.CurrentCulture : new CultureInfo(language, true);
			return date.ToLongDateString(ci);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Long date in the given culture.
		/// </summary>
		public static string ToLongDateString(this DateTime date, CultureInfo ci)
		{
			return date.ToString(ci.DateTimeFormat.LongDatePattern, ci);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Short date in the given culture.
		/// </summary>
		public static string ToShortDateString(this DateTime date, CultureInfo ci)
		{
			return date.ToString(ci.DateTimeFormat.ShortDatePattern, ci);
		}
	}
}
