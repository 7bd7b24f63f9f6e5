// Replaces the maker's base library (class TempDir of StwBasics / AlredorBasics), which is not
// available. Written from the callers in the parts; only the members they call.
using System;
using System.IO;
//==========================================================================================================================================
namespace AlredorBasics
{
	/// <summary>
	/// A folder &lt;baseDir&gt;/&lt;name&gt; for temporary files with one extension.
	/// </summary>
	public class TempDir : IDisposable
	{
		private readonly string folder;
		private readonly string ext;
		private readonly bool deleteOnDispose;

		//---------------------------------------------------------------------------
		public TempDir(string baseDir, string name, string ext, bool deleteOnDispose)
		{
			this.folder = Path.Combine(baseDir, name);
			this.ext = ext;
			this.deleteOnDispose = deleteOnDispose;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Path of a new, not yet existing file in the folder (the folder is created).
		/// </summary>
		public string GetUniqueFilePathName()
		{
			Directory.CreateDirectory(folder);
			string path;
			do
			{
				path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ext);
			}
			while (File.Exists(path));
			return path;
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Deletes the folder with its files; files still in use stay.
		/// </summary>
		public void Remove()
		{
			Basics.DeleteDir(folder);
		}

		//---------------------------------------------------------------------------
		public void Dispose()
		{
			if (deleteOnDispose)
			{
				Remove();
			}
		}
	}
}
