/*
 * Formats one log line and fans it out to the console, a custom delegate, the debugger output and
 * a file, as selected by the Outputs flags. Every line is numbered with a static counter shared by
 * all instances. Only a successful file append advances that counter. File output goes either to
 * one fixed file or to a folder of rotating numbered files, each holding linesPerFile lines.
 * Setting the folder first archives the previous session's folder into a sibling "_old" directory.
 * The console and file writes are guarded by process-wide mutexes.
 */
using AlredorBasics;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
//==========================================================================================================================================
namespace MyDebug
{
	public delegate void DelegateOutput(ConsoleColor color, string text);

	/// <summary>
	/// All sets every bit of the low byte, so HasFlag is true for each defined output.
	/// </summary>
	[Flags]
	public enum Outputs
	{
		None = 0x00,
		Console = 0x01,
		Debug = 0x02,
		File = 0x04,
		Custom = 0x08,
		Protocol = 0x10,
		All = 0xFF
	}

	public class MyDbgBase
	{
		public const int version = 0;
		public const int revision = 4;
		/// <summary>
		/// File lines are padded to this width before the caller tag is appended, so the tags line
		/// up; longer lines are not truncated.
		/// </summary>
		private const int rightColumn = 105;

		private static readonly CultureInfo cultureInfo = CultureInfo.InvariantCulture;
		public string debugFile = null;
		public string folderName = null;
		public Outputs debugOutputs = 0;
		/// <summary>
		/// Static, so it is shared by the MyDbg and MyProt instances. Console, Debug and Custom
		/// output show its current value without advancing it, so a line that is not written to
		/// file repeats the previous number.
		/// </summary>
		public static int lineCount = 0;
		public int linesPerFile = 0;
		public int maxFiles = 0;
		public int indent = 0;

		public int maxSessions = 0;

		public DelegateOutput customOutput;

		private const string dateTimeFormat = "dd.MM.yyyy HH:mm:ss.fff";
		private const string timeFormat = "HH:mm:ss.fff";
		private static readonly Mutex consoleMutex = new Mutex();
		private static readonly Mutex fileMutex = new Mutex();
		//---------------------------------------------------------------------------
		public MyDbgBase()
		{
			// File is selected by default but stays inactive until debugFile or folderName is set.
			debugOutputs = Outputs.Console | Outputs.Debug | Outputs.File;
			linesPerFile = 1000;
			maxFiles = 100;
			maxSessions = 10;
		}
		//---------------------------------------------------------------------------
		public void WriteLine() { WriteLine(""); }
		//---------------------------------------------------------------------------
		public void WriteLine(Int32 zahl) { WriteLine(zahl.ToString()); }
		//---------------------------------------------------------------------------
		public void WriteLine(string text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			WriteLine(ConsoleColor.White, text, memberName, sourceFilePath, sourceLineNumber);
		}

		public void WriteLine(ConsoleColor color, string? text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			String? t;
			string time;
			//---------------------------------------------------------------------------
			if (text == null) { text = "<null>"; }
			//---------------------------------------------------------------------------
			text = text.Replace("\x00", "");
			// NUL characters have already been stripped. The indent prepends one '∙' per level,
			// e.g. indent 2 turns "x" into "∙∙x".
			if (indent > 0)
			{
				text = new string('∙', indent) + text;
			}
			//---------------------------------------------------------------------------
			if (debugOutputs.HasFlag(Outputs.Console))
			{
				time = DateTime.Now.ToString(timeFormat, cultureInfo);
				// The mutex keeps the colour change, write and reset together so lines from
				// different threads don't take each other's colour.
				consoleMutex.WaitOne();
				Console.ForegroundColor = color;
				Console.WriteLine(String.Format("{0:D8} {1}: {2}", lineCount, time, text));
				Console.ForegroundColor = ConsoleColor.White;
				consoleMutex.ReleaseMutex();
			}
			//---------------------------------------------------------------------------
			if (debugOutputs.HasFlag(Outputs.Custom))
			{
				if (customOutput != null)
				{
					time = DateTime.Now.ToString(timeFormat, cultureInfo);
					// A bare "\n" becomes a blank line, and a trailing newline is split off into
					// an extra blank call. With indent > 0, "\n" arrives as "∙\n" and so takes the
					// second branch.
					if (text == "\n")
					{
						customOutput(color, "");
					}
					else if ((text.Length > 0) && (text.Right(1) == "\n"))
					{
						customOutput(color, String.Format("{0:D8} {1}: {2}", lineCount, time, text.Left(text.Length - 1)));
						customOutput(color, "");
					}
					else
					{
						customOutput(color, String.Format("{0:D8} {1}: {2}", lineCount, time, text));
					}
				}
			}
			//---------------------------------------------------------------------------
			if (debugOutputs.HasFlag(Outputs.Debug))
			{
				time = DateTime.Now.ToString(timeFormat, cultureInfo);
				System.Diagnostics.Debug.WriteLine(String.Format("{0:D8} {1}: {2}", lineCount, time, text));
			}
			//---------------------------------------------------------------------------
			if (debugOutputs.HasFlag(Outputs.File))
			{
				// With no target file or folder set, file output is skipped; since this is the
				// last block, nothing else is lost.
				if (String.IsNullOrEmpty(debugFile) && (String.IsNullOrEmpty(folderName)))
				{
					return;
				}
				//---------------------------------------------------------------------------
				time = DateTime.Now.ToString(timeFormat, cultureInfo);
				//---------------------------------------------------------------------------
				// only filename instead of full path
				sourceFilePath = sourceFilePath.Replace(@"C:\Users\dev.user\source\repos\", "");
				// Splitting on backslashes lets a path whose first two segments match be shortened
				// by one level.
				string[] sa = sourceFilePath.Split('\\');
				if ((sa.Length >= 2) && (sa[0] == sa[1]))
				{
					// e.g.
					// ...\source\repos\MyReflect\MyReflect\MyReflect.cs
					// sa[1] is the project name
					// therfore cut away sa[0]\
					sourceFilePath = sourceFilePath.Substring(sa[0].Length + 1);
				}
				//---------------------------------------------------------------------------
				string thr = Thread.CurrentThread.Name;
				// Only the first letter of the colour name is kept, e.g. Red gives "R"; Green and
				// Gray both give "G", and White is shown as a space.
				string col = color.ToString().Substring(0, 1);
				if (col == "W") { col = " "; }
				//---------------------------------------------------------------------------
				t = String.Format("{0:D8} {1}: {2} {3}", lineCount, time, col, text);
				t = t.PadRight(rightColumn);
				t += String.Format("   <{0} {1}() '{2}' {3}>", sourceFilePath, memberName, thr, sourceLineNumber);
				t += "\r\n";
				WriteToFile(t);
			}
		}
		//---------------------------------------------------------------------------
		public void FolderNameSet(string folderName)
		{
			// Erst wird das alte Verzeichnis archiviert und neu angelegt, dann schreibt die neue
			// Sitzung ihre ersten Zeilen (sonst landen sie im alten Verzeichnis).
			string dirOld = null, dest = null;
			bool created = false, moved = false;
			// Archiving runs only when maxSessions is positive; with 0 the folder is simply
			// emptied and recreated.
			if (maxSessions > 0)
			{
				string name = "debug";
				dirOld = folderName;
				string x = dirOld.Right(1);
				if (x == "/" || x == "\\")
				{
					dirOld = dirOld.Left(dirOld.Length - 1);
				}
				dirOld += "_old";
				// WriteToFile updates this time on every line, so the archive name reflects when
				// the previous session last wrote.
				DateTime dt = Directory.GetLastWriteTime(folderName);
				dest = Path.Combine(dirOld, name + "_" + ToFileName(dt));

				created = Basics.CreateDir(dirOld);
				moved = Basics.MoveDir(folderName, dest);

				string[] oldDirs = Directory.GetDirectories(dirOld, name + "_*", SearchOption.TopDirectoryOnly);
				// The yyyy-MM-dd_HH-mm-ss suffix sorts chronologically, so the oldest archives
				// come first.
				Array.Sort(oldDirs, StringComparer.InvariantCulture);

				// E.g. 12 archives with maxSessions 10 delete indices 0 and 1, leaving the 10
				// newest.
				for (int i = 0; i < oldDirs.Length - maxSessions; i++)
				{
					Basics.DeleteDir(oldDirs[i]);
				}
			}

			// Any folder left here (for instance if the move did not happen) is deleted and
			// recreated empty.
			Basics.DeleteDir(folderName);
			Basics.CreateDir(folderName);
			// These status lines go through MyDbg's shared instance and its settings; only the
			// final line goes through this instance.
			MyDbg.WriteLine("FolderNameSet(" + folderName + ")");
			MyDbg.WriteLine($"maxSessions: {maxSessions}");
			if (maxSessions > 0)
			{
				MyDbg.WriteLine($"directory '{dirOld}' created: {created}");
				MyDbg.WriteLine($"directory '{folderName}' moved to '{dest}': {moved}");
			}
			MyDbg.WriteLine("starting debugging output at " + DateTime.Now.ToString(dateTimeFormat, cultureInfo));
			WriteLine("FolderName set to '" + folderName + "'");
		}

		private string ToFileName(DateTime time, bool ticks = false)
		{
			// No culture is passed, so the current culture formats the date.
			var format = "yyyy-MM-dd_HH-mm-ss" + (ticks ? "-fff" : "");
			return time.ToString(format);
		}

		//---------------------------------------------------------------------------
		public void DebugFileSet(string fileName)
		{
			try
			{
				// The file is removed so the session starts empty; errors such as the file being
				// missing are ignored.
				File.Delete(fileName);
			}
			catch (Exception)
			{
				// ignored
			}
			WriteLine("starting debugging output at " + DateTime.Now.ToString(dateTimeFormat, cultureInfo));
			WriteLine("DebugFile set to '" + fileName + "'");
		}
		//---------------------------------------------------------------------------
		private string GetFileName()
		{
			string txt;

			// A fixed debugFile takes precedence over the folder and receives every line, with no
			// rotation.
			if (!String.IsNullOrEmpty(debugFile))
			{
				return debugFile;
			}
			if (String.IsNullOrEmpty(folderName))
			{
				return null;
			}
			// linesPerFile must be nonzero. E.g. lineCount 2500 with 1000 lines per file gives
			// index 2 and file 00002000.txt.
			int fileIndex = lineCount / linesPerFile;
			int fileStartLine = fileIndex * linesPerFile;
			// Only when a new file starts is the oldest one removed, keeping at most maxFiles
			// files. Der Zähler ist gemeinsam: die Grenzzeile kann eine andere Instanz (MyProt)
			// geschrieben haben, daher zählt, ob das File dieser Zeile schon besteht.
			if (!File.Exists(Path.Combine(folderName, String.Format("{0:D8}.txt", fileStartLine))))
			{
				int oldestFileStartLine = fileStartLine - (maxFiles * linesPerFile);
				if (oldestFileStartLine >= 0)
				{
					txt = String.Format("{0:D8}.txt", oldestFileStartLine);
					try
					{
						File.Delete(Path.Combine(folderName, txt));
					}
					catch (Exception)
					{
						// ignore
					}
				}
			}
			txt = String.Format("{0:D8}.txt", fileStartLine);
			return Path.Combine(folderName, txt);
		}
		//---------------------------------------------------------------------------
		private void WriteToFile(string text)
		{
			// The file is chosen from the counter before writing, so line N goes to the file whose
			// start line is N rounded down to a multiple of linesPerFile.
			string filename = GetFileName();
			fileMutex.WaitOne();
			try
			{
				StreamWriter sw = File.AppendText(filename);
				sw.Write(text);
				sw.Close();
				// The counter advances only after a successful append; on failure the exception is
				// printed to the console and the number is reused.
				lineCount++;
			}
			catch (Exception exc)
			{
				Console.WriteLine(String.Format("FileWrite Exception: {0}", exc));
			}

			// Touching the folder's write time gives FolderNameSet the session end time used to
			// name the archive.
			if (!String.IsNullOrEmpty(folderName) && Directory.Exists(folderName))
			{
				Directory.SetLastWriteTime(folderName, DateTime.Now);
			}
			fileMutex.ReleaseMutex();
		}

	}
}
