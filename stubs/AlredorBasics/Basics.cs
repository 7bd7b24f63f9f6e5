// Replaces the maker's base library (class Basics of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.Globalization;
using System.IO;
using System.Resources;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// File and folder helpers and other small functions used by all parts.
	/// </summary>
	public static partial class Basics
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// Creates the folder with all its parents. True if it exists afterwards; never throws.
		/// </summary>
		public static bool CreateDir(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
				return Directory.Exists(path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Deletes the folder with its content. A missing folder is not an error.
		/// </summary>
		public static bool DeleteDir(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				return !Directory.Exists(path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Moves the folder src to dest (dest must not exist yet). True on success.
		/// </summary>
		public static bool MoveDir(string src, string dest)
		{
			try
			{
				Directory.Move(src, dest);
				return Directory.Exists(dest);
			}
			catch (Exception)
			{
				return false;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Localised text: the culture ci, then English; a blank entry counts as missing, "#####" if
		/// absent. The two characters \n become a line break, %1..%n are replaced by args.
		/// </summary>
		public static string GetLoc(ResourceManager rm, CultureInfo ci, string name, params object[] args)
		{
			string locString = rm.GetString(name, ci);
			if (locString == null || locString.Trim() == "")
			{
				locString = rm.GetString(name, new CultureInfo("en", true));
				if (locString == null || locString.Trim() == "")
				{
					return "#####";
				}
			}
			locString = locString.Replace("\\n", Environment.NewLine);
			// highest number first, so "%1" does not eat the start of "%10"
			for (int i = args.Length - 1; i >= 0; i--)
			{
				locString = locString.Replace("%" + (i + 1).ToString(CultureInfo.InvariantCulture), args[i]?.ToString());
			}
			return locString;
		}
	}
}
