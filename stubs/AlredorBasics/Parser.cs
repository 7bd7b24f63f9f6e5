// Replaces the maker's base library (class Parser of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.ComponentModel;
using System.Globalization;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Parses invariant text; returns a neutral value instead of throwing.
	/// </summary>
	public static partial class Parser
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// Integer of the text, 0 when it is not a number.
		/// </summary>
		public static int ParseInt(string s)
		{
			ParseInt(s, out int value);
			return value;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// True if the text is an integer; value is 0 otherwise.
		/// </summary>
		public static bool ParseInt(string s, out int value)
		{
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Number of the text ("." as decimal point, "," accepted too), 0 when it is not a number.
		/// </summary>
		public static double ParseDouble(string s)
		{
			ParseDouble(s, out double value);
			return value;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// True if the text is a number ("." as decimal point, "," accepted too); value is 0 otherwise.
		/// </summary>
		public static bool ParseDouble(string s, out double value)
		{
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return true;
			}
			if (s != null && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return true;
			}
			value = 0;
			return false;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// "1" or "True" give true, everything else ("0", "2", "False", junk) gives false.
		/// </summary>
		public static bool ParseBoolInt(string s)
		{
			if (s == null)
			{
				return false;
			}
			s = s.Trim();
			return s == "1" || String.Equals(s, bool.TrueString, StringComparison.OrdinalIgnoreCase);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Unsigned long of the text, 0 when it is not a number.
		/// </summary>
		public static ulong ParseUlong(string s)
		{
			ulong.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong value);
			return value;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Local time of a unix time stamp (seconds since 1970-01-01 UTC); DateTime.MinValue for bad input.
		/// </summary>
		public static DateTime ParseUnixTimeStamp(string s)
		{
			if (!long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long seconds))
			{
				return DateTime.MinValue;
			}
			try
			{
				return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// "major.minor.patch" as major * 1000000 + minor * 1000 + patch; -1 for bad input.
		/// </summary>
		public static int ParseTotalVersion3(string s)
		{
			if (s == null)
			{
				return -1;
			}
			string[] parts = s.Trim().Split('.');
			if (parts.Length != 3)
			{
				return -1;
			}
			if (!ParseInt(parts[0], out int major) || !ParseInt(parts[1], out int minor) || !ParseInt(parts[2], out int patch))
			{
				return -1;
			}
			return major * 1000000 + minor * 1000 + patch;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// "Ascending" or "Descending" (case ignored), null for anything else.
		/// </summary>
		public static ListSortDirection? ParseListSortDirection(string s)
		{
			if (s == null)
			{
				return null;
			}
			switch (s.Trim().ToLowerInvariant())
			{
				case "ascending": return ListSortDirection.Ascending;
				case "descending": return ListSortDirection.Descending;
				default: return null;
			}
		}
	}
}
