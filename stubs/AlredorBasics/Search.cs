// Replaces the maker's base library (class Search of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.IO;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// Searching in streams.
	/// </summary>
	public static class Search
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// Position (counted from where the stream stands) of the first occurrence of pattern; -1 if none.
		/// </summary>
		public static long IndexOf(Stream stream, byte[] pattern)
		{
			if (pattern.Length == 0)
			{
				return 0;
			}
			// failure table (Knuth-Morris-Pratt), so the stream is read only once
			int[] fail = new int[pattern.Length];
			for (int i = 1, k = 0; i < pattern.Length; i++)
			{
				while (k > 0 && pattern[i] != pattern[k]) k = fail[k - 1];
				if (pattern[i] == pattern[k]) k++;
				fail[i] = k;
			}

			byte[] buffer = new byte[65536];
			long position = 0;
			int matched = 0;
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < read; i++)
				{
					while (matched > 0 && buffer[i] != pattern[matched]) matched = fail[matched - 1];
					if (buffer[i] == pattern[matched]) matched++;
					if (matched == pattern.Length)
					{
						return position + i - pattern.Length + 1;
					}
				}
				position += read;
			}
			return -1;
		}
	}
}
