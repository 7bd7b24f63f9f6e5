using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MyDebug;
using Xunit;
//==========================================================================================================================================
namespace Tests
{
	/// <summary>
	/// MyDbg and MyProt keep static state (one shared line counter, one logger each): their tests
	/// run in this collection, one after the other and not beside other tests.
	/// </summary>
	[CollectionDefinition("MyDbg", DisableParallelization = true)]
	public class MyDbgCollection { }

	[Collection("MyDbg")]
	public class MyDebugTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "mydebug-tests-" + Guid.NewGuid().ToString("N"));

		//---------------------------------------------------------------------------
		public void Dispose()
		{
			// no further file lines into the deleted folders, back to the default sizes
			MyDbg.DebugOutputs = Outputs.Console;
			MyProt.DebugOutputs = Outputs.None;
			MyDbg.LinesPerFile = 1000;
			MyDbg.MaxFiles = 100;
			try { Directory.Delete(root, true); } catch (Exception) { }
		}

		//---------------------------------------------------------------------------
		private string Dir(string name) { return Path.Combine(root, name); }

		/// <summary>
		/// All file lines of a log folder, oldest file first.
		/// </summary>
		private static List<string> Lines(string dir)
		{
			return Directory.GetFiles(dir, "*.txt").OrderBy(f => f, StringComparer.Ordinal)
				.SelectMany(File.ReadAllLines).ToList();
		}

		/// <summary>
		/// The 8-digit number at the start of the (only) line holding text.
		/// </summary>
		private static int Number(List<string> lines, string text)
		{
			return int.Parse(lines.Single(l => l.Contains(text)).Substring(0, 8));
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void DebugLog_NumberedFilesRotateByLinesPerFileAndKeepMaxFiles()
		{
			string dir = Dir("rotate");
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.LinesPerFile = 3;
			MyDbg.MaxFiles = 2;
			MyDbg.FolderName = dir;
			for (int i = 0; i < 20; i++)
			{
				MyDbg.WriteLine("line " + i);
			}

			string[] names = Directory.GetFiles(dir, "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(f => f, StringComparer.Ordinal).ToArray();
			Assert.Equal(2, names.Length);
			int first = int.Parse(names[0]);
			Assert.Equal(0, first % 3);
			Assert.Equal(first + 3, int.Parse(names[1]));
			// every file holds the lines numbered from its name on
			foreach (string name in names)
			{
				foreach (string line in File.ReadAllLines(Path.Combine(dir, name + ".txt")))
				{
					int n = int.Parse(line.Substring(0, 8));
					Assert.InRange(n, int.Parse(name), int.Parse(name) + 2);
				}
			}
			// the line names its caller
			Assert.Contains(File.ReadAllLines(Path.Combine(dir, names[1] + ".txt")), l => l.Contains("line 19") && l.Contains(nameof(DebugLog_NumberedFilesRotateByLinesPerFileAndKeepMaxFiles) + "()"));
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void DebugLog_ArchivesPreviousFolder()
		{
			string dir = Dir("session");
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.FolderName = dir;
			MyDbg.WriteLine("first session");
			MyDbg.FolderName = dir;

			string archive = Directory.GetDirectories(dir + "_old", "debug_*").Single();
			Assert.Contains(Lines(archive), l => l.Contains("first session"));
			Assert.DoesNotContain(Lines(dir), l => l.Contains("first session"));
			Assert.Contains(Lines(dir), l => l.Contains("FolderName set to"));
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Two program starts as App sets the log up: the old folder is archived under its own
		/// time before the new session writes, which starts at 00000000 in the fresh folder.
		/// </summary>
		[Fact]
		public void DebugLog_NewSessionWritesOnlyIntoFreshFolder()
		{
			string dir = Dir("restart");
			var console = new StringWriter();
			TextWriter stdout = Console.Out;
			MyDbg.DebugOutputs = Outputs.Console | Outputs.File;
			Console.SetOut(console);
			try
			{
				MyDbgBase.lineCount = 0;
				MyDbg.FolderName = dir;
				MyDbg.WriteLine("first session");
				Directory.SetLastWriteTime(dir, new DateTime(2020, 1, 2, 3, 4, 5));
				MyDbgBase.lineCount = 0;
				MyDbg.FolderName = dir;
			}
			finally
			{
				Console.SetOut(stdout);
			}

			string archive = Directory.GetDirectories(dir + "_old", "debug_*").Single();
			Assert.Equal("debug_2020-01-02_03-04-05", Path.GetFileName(archive));
			Assert.Contains("first session", Lines(archive).Last());
			Assert.Equal(0, Number(Lines(dir), "FolderNameSet(" + dir + ")"));
			Assert.DoesNotContain("Exception", console.ToString());
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void DebugLog_OutputsChooseFileCustomOrDebug()
		{
			string dir = Dir("outputs");
			var custom = new List<string>();
			var debug = new StringWriter();
			var listener = new TextWriterTraceListener(debug);
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.FolderName = dir;
			MyDbg.CustomOutput = (color, text) => custom.Add(text);

			MyDbg.WriteLine("only in file");
			MyDbg.DebugOutputs = Outputs.Custom;
			MyDbg.WriteLine("only in custom");
			MyDbg.WriteLine("split\n");
			Trace.Listeners.Add(listener);
			try
			{
				MyDbg.DebugOutputs = Outputs.Debug;
				MyDbg.WriteLine("only in debug");
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}

			List<string> lines = Lines(dir);
			Assert.Contains(lines, l => l.Contains("only in file"));
			Assert.DoesNotContain(lines, l => l.Contains("only in custom"));
			Assert.DoesNotContain(custom, l => l.Contains("only in file"));
			Assert.Matches(@"^\d{8} \d\d:\d\d:\d\d\.\d{3}: only in custom$", custom.Single(l => l.Contains("only in custom")));
			// a trailing "\n" gives the text line plus an empty line
			Assert.Equal(new[] { "split", "" }, custom.Skip(custom.Count - 2).Select(l => l.Length > 0 ? l.Substring(l.IndexOf(": ") + 2) : l));
			Assert.DoesNotContain(custom, l => l.Contains("only in debug"));
			Assert.DoesNotContain(lines, l => l.Contains("only in debug"));
#if DEBUG
			// the debugger output exists in Debug builds only
			Assert.Contains("only in debug", debug.ToString());
			Assert.DoesNotContain("only in custom", debug.ToString());
#endif
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void ProtocolLog_OwnFolderAndSameNumberInDebugLog()
		{
			string dbg = Dir("dbg");
			string prot = Dir("prot");
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.FolderName = dbg;
			MyDbg.WriteLine("before protocol");
			// MyProt makes its own logger on first use, once per process: another one must not
			// restart the shared numbering
			new MyDbgBase();
			MyProt.DebugOutputs = Outputs.File;
			MyProt.FolderName = prot;

			MyProt.WriteLine("protocol one");
			MyDbg.WriteLine("debug only");
			MyProt.WriteLine("protocol two");

			List<string> p = Lines(prot);
			List<string> d = Lines(dbg);
			Assert.DoesNotContain(p, l => l.Contains("debug only"));
			Assert.Equal(Number(p, "protocol one"), Number(d, "protocol one"));
			Assert.Equal(Number(p, "protocol two"), Number(d, "protocol two"));
			int n = Number(d, "protocol one");
			Assert.True(n > Number(d, "before protocol"));
			Assert.Equal(n + 1, Number(d, "debug only"));
			Assert.Equal(n + 2, Number(d, "protocol two"));
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// GuideMaster's setup: the protocol goes to a custom output only, the debug log to its file.
		/// </summary>
		[Fact]
		public void ProtocolLog_CustomOnlyKeepsDebugNumberingInOrder()
		{
			string dbg = Dir("dbg2");
			var custom = new List<string>();
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.FolderName = dbg;
			MyProt.DebugOutputs = Outputs.Custom;
			MyProt.CustomOutput = (color, text) => custom.Add(text);
			MyDbg.WriteLine("debug one");

			MyProt.WriteLine("protocol one");
			MyProt.WriteLine("protocol two");
			MyDbg.WriteLine("debug two");

			List<string> d = Lines(dbg);
			int n = Number(d, "debug one");
			Assert.Equal(n + 1, Number(d, "protocol one"));
			Assert.Equal(n + 2, Number(d, "protocol two"));
			Assert.Equal(n + 3, Number(d, "debug two"));
			Assert.Equal(n + 1, Number(custom, "protocol one"));
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The protocol log, set up as in MainWindow, takes a file boundary line of the shared
		/// counter: the debug log still keeps only MaxFiles files.
		/// </summary>
		[Fact]
		public void DebugLog_PrunesAlsoWhenProtocolLogTookBoundaryLine()
		{
			string dbg = Dir("prune");
			MyDbg.DebugOutputs = Outputs.File;
			MyDbg.LinesPerFile = 5;
			MyDbg.MaxFiles = 3;
			MyDbg.FolderName = dbg;
			MyProt.FolderName = Dir("prot3");
			MyProt.DebugOutputs = Outputs.File;
			for (int i = 0; (i < 15) || (MyDbgBase.lineCount % 5 != 0); i++)
			{
				MyDbg.WriteLine("debug " + i);
			}
			// this line goes into the protocol file only
			MyProt.CustomOutput = (color, text) => { };
			MyProt.DebugOutputs = Outputs.Custom;
			for (int i = 0; i < 5; i++)
			{
				MyProt.WriteLine("protocol " + i);
			}

			Assert.Equal(3, Directory.GetFiles(dbg, "*.txt").Length);
		}
	}
}
