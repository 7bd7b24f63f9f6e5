/*
 * Provides a second static logger, used as a protocol, that owns its own MyDbgBase instance and so
 * has settings separate from MyDbg. It exposes the same property pattern: each setter stores the
 * field and logs the change, and the file and folder setters also prepare their targets. Every
 * line is written twice: first through this instance, then through MyDbg's shared instance. The
 * shared line counter is adjusted between the two writes. As a result, a line appears in both logs
 * under the same number, while each copy follows its own logger's output settings.
 */
using System;
using System.Runtime.CompilerServices;

//==========================================================================================================================================
namespace MyDebug
{
	public class MyProt
	{
		/// <summary>
		/// Shares only the static lineCount with MyDbg; folder, file, output flags and limits are
		/// independent.
		/// </summary>
		public static MyDbgBase myDbgBase = new MyDbgBase();
		//---------------------------------------------------------------------------
		public static string DebugFile
		{
			get { return myDbgBase.debugFile; }
			set { myDbgBase.debugFile = value; myDbgBase.DebugFileSet(myDbgBase.debugFile); }
		}
		//---------------------------------------------------------------------------
		public static Outputs DebugOutputs
		{
			get { return myDbgBase.debugOutputs; }
			set { myDbgBase.debugOutputs = value; myDbgBase.WriteLine($"DebugOutputs set to '{myDbgBase.debugOutputs}'"); }
		}
		//---------------------------------------------------------------------------
		public static string FolderName
		{
			get { return myDbgBase.folderName; }
			set { myDbgBase.folderName = value; myDbgBase.FolderNameSet(myDbgBase.folderName); }
		}
		//---------------------------------------------------------------------------
		public static Int32 LinesPerFile
		{
			get { return myDbgBase.linesPerFile; }
			set { myDbgBase.linesPerFile = value; myDbgBase.WriteLine($"linesPerFile set to '{myDbgBase.linesPerFile}'"); }
		}
		//---------------------------------------------------------------------------
		public static Int32 MaxFiles
		{
			get { return myDbgBase.maxFiles; }
			set { myDbgBase.maxFiles = value; myDbgBase.WriteLine($"MaxFiles set to '{myDbgBase.maxFiles}'"); }
		}
		//---------------------------------------------------------------------------
		public static DelegateOutput CustomOutput
		{
			set { myDbgBase.customOutput = value; myDbgBase.WriteLine($"CustomOutput set to '{myDbgBase.customOutput}'"); }
		}
		//---------------------------------------------------------------------------
		// WriteLine
		//
		//---------------------------------------------------------------------------
		public static void WriteLine()
		{
			// "\n" rather than an empty string, so a custom output sink receives a blank line
			// instead of a numbered empty entry.
			WriteLine("\n");
		}
		//-------------------------------------------------------------------------------
		public static void WriteLine(Object obj)
		{
			// Caller info is captured at this call inside MyProt, not at the original caller.
			WriteLine(obj?.ToString());
		}

		public static void WriteLine(ConsoleColor color, Object obj)
		{
			WriteLine(color, obj?.ToString());
		}
		//-------------------------------------------------------------------------------
		public static void WriteLine(string text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			WriteLine(ConsoleColor.White, text, memberName, sourceFilePath, sourceLineNumber);
		}

		public static void WriteLine(ConsoleColor color, string text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			// E.g. with a count of 57, a successful protocol file write raises it to 58. It is put
			// back to 57, so the main log's write also shows 00000057 and leaves the count at 58.
			int lineCount = MyDbgBase.lineCount;
			myDbgBase.WriteLine(color, text, memberName, sourceFilePath, sourceLineNumber);
			// Undoes the increment from the protocol file write (if there was one) so the copy in
			// the main log gets the same line number; since the counter is shared, both files number
			// this line alike.
			if (MyDbgBase.lineCount != lineCount) { MyDbgBase.lineCount--; }
			// The copy uses MyDbg's own flags, so it may go to outputs that the protocol instance
			// has turned off, and the reverse.
			MyDbg.myDbgBase.WriteLine(color, text, memberName, sourceFilePath, sourceLineNumber);
		}

	} // end class MyProt
} // end namespace
