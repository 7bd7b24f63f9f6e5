// Replaces the maker's base library (class Basics of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
//==========================================================================================================================================
namespace AlredorBasics
{
	public static partial class Basics
	{
		#region files and folders

		//---------------------------------------------------------------------------
		/// <summary>
		/// Copies the folder src with all its content to dest (created if missing).
		/// </summary>
		public static void CopyDir(string src, string dest)
		{
			Directory.CreateDirectory(dest);
			foreach (string file in Directory.GetFiles(src))
			{
				File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
			}
			foreach (string dir in Directory.GetDirectories(src))
			{
				CopyDir(dir, Path.Combine(dest, Path.GetFileName(dir)));
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Deletes the file. A missing file is not an error; never throws.
		/// </summary>
		public static bool DeleteFile(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				return !File.Exists(path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Copies the file, overwriting dest. True on success; never throws.
		/// </summary>
		public static bool CopyFile(string src, string dest)
		{
			try
			{
				File.Copy(src, dest, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Folder of the running program, with a trailing separator.
		/// </summary>
		public static string ProgramDirectory
		{
			get { return AppContext.BaseDirectory; }
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Full path of the running program's executable.
		/// </summary>
		public static string ProgramPathAndName
		{
			get { return Environment.ProcessPath; }
		}

		#endregion

		#region arguments, ids and numbers

		//---------------------------------------------------------------------------
		/// <summary>
		/// Value of the command-line argument "name=value" (name case insensitive); null if absent.
		/// </summary>
		public static string GetArgument(string[] args, string name)
		{
			if (args == null)
			{
				return null;
			}
			foreach (string arg in args)
			{
				if (arg == null)
				{
					continue;
				}
				int index = arg.IndexOf('=');
				if (index > 0 && String.Equals(arg.Substring(0, index).Trim(), name, StringComparison.OrdinalIgnoreCase))
				{
					return arg.Substring(index + 1);
				}
			}
			return null;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Lowest id in [min, max] (bounds inclusive) that is not used; -1 if all are used.
		/// </summary>
		public static int GetLowestFreeId(IEnumerable<int> used, int min, int max)
		{
			HashSet<int> usedSet = new HashSet<int>(used);
			for (int id = min; id <= max; id++)
			{
				if (!usedSet.Contains(id))
				{
					return id;
				}
			}
			return -1;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Rounds the value to the given number of significant digits, e.g. 1234.5 with 3 gives 1230.
		/// </summary>
		public static double RoundActiveDigits(double value, int digits)
		{
			if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
			{
				return value;
			}
			int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
			int decimals = digits - magnitude;
			if (decimals >= 0 && decimals <= 15)
			{
				return Math.Round(value, decimals);
			}
			double scale = Math.Pow(10, decimals);
			return Math.Round(value * scale) / scale;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Check digit of a 9-digit serial number (EAN style): the digits weighted 1, 3, 1, ... from
		/// the right, check digit included, sum to a multiple of 10.
		/// </summary>
		public static bool IsEanValid(string number)
		{
			if (String.IsNullOrEmpty(number))
			{
				return false;
			}
			int sum = 0;
			for (int i = 0; i < number.Length; i++)
			{
				char c = number[number.Length - 1 - i];
				if (c < '0' || c > '9')
				{
					return false;
				}
				sum += (c - '0') * ((i % 2 == 0) ? 1 : 3);
			}
			return sum % 10 == 0;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// True if the text starts with a 9-digit serial number.
		/// </summary>
		public static bool StartsWithSerialNumber(this string s)
		{
			if (s == null || s.Length < 9)
			{
				return false;
			}
			for (int i = 0; i < 9; i++)
			{
				if (s[i] < '0' || s[i] > '9')
				{
					return false;
				}
			}
			return true;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// name itself if no item's key equals it, else name + fmt with "%1" replaced by the first
		/// number (from 1) that gives a name not yet used.
		/// </summary>
		public static string GetNumbered<T>(this string name, IEnumerable<T> items, Func<T, string> key, string fmt)
		{
			HashSet<string> names = new HashSet<string>(items.Select(key));
			if (!names.Contains(name))
			{
				return name;
			}
			for (int i = 1; ; i++)
			{
				string numbered = name + fmt.Replace("%1", i.ToString(CultureInfo.InvariantCulture));
				if (!names.Contains(numbered))
				{
					return numbered;
				}
			}
		}

		#endregion

		#region text

		//---------------------------------------------------------------------------
		/// <summary>
		/// Maps text to 7-bit ASCII: umlauts become ae, oe, ue, ß becomes ss, accents are dropped,
		/// every other non-ASCII character becomes '?'.
		/// </summary>
		public static string UnicodeToAscii(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in text)
			{
				switch (c)
				{
					case 'ä': sb.Append("ae"); continue;
					case 'ö': sb.Append("oe"); continue;
					case 'ü': sb.Append("ue"); continue;
					case 'Ä': sb.Append("Ae"); continue;
					case 'Ö': sb.Append("Oe"); continue;
					case 'Ü': sb.Append("Ue"); continue;
					case 'ß': sb.Append("ss"); continue;
				}
				if (c < 0x80)
				{
					sb.Append(c);
					continue;
				}
				// accented letters: base letter without the combining marks
				string decomposed = c.ToString().Normalize(NormalizationForm.FormD);
				char baseChar = decomposed[0];
				bool hasOnlyMarks = decomposed.Skip(1).All(m => CharUnicodeInfo.GetUnicodeCategory(m) == UnicodeCategory.NonSpacingMark);
				sb.Append(baseChar < 0x80 && decomposed.Length > 1 && hasOnlyMarks ? baseChar : '?');
			}
			return sb.ToString();
		}

		#endregion

		#region reflection

		//---------------------------------------------------------------------------
		/// <summary>
		/// Value of a (non-public) instance property; null if there is none of that name.
		/// </summary>
		public static object GetPrivateProperty(object o, string name)
		{
			PropertyInfo pi = FindProperty(o, name);
			return pi?.GetValue(o);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Sets a (non-public) instance property; nothing happens if there is none of that name.
		/// </summary>
		public static void SetPrivateProperty(object o, string name, object value)
		{
			PropertyInfo pi = FindProperty(o, name);
			pi?.SetValue(o, value);
		}

		//---------------------------------------------------------------------------
		private static PropertyInfo FindProperty(object o, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
			for (Type t = o?.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo pi = t.GetProperty(name, flags);
				if (pi != null)
				{
					return pi;
				}
			}
			return null;
		}

		#endregion
	}
}
