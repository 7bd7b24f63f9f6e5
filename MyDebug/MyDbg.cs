/*
 * Provides a static front end for debug logging that routes all settings and messages through a
 * single shared MyDbgBase instance. Each property setter writes the matching field and then logs
 * the change through that same instance. The DebugFile and FolderName setters also prepare the
 * target by deleting the old file or archiving the old folder. Every WriteLine overload ends in
 * the colour overload, which passes the compiler-supplied caller member, file and line on to
 * MyDbgBase.WriteLine.
 */
using System;
using System.Runtime.CompilerServices;
//==========================================================================================================================================
namespace MyDebug
{
	public class MyDbg
	{
		/// <summary>
		/// MyDbgBase.FolderNameSet writes its status lines through this instance, and MyProt copies
		/// each of its lines into it, so it acts as the main log.
		/// </summary>
		public static MyDbgBase myDbgBase = new MyDbgBase();
		//---------------------------------------------------------------------------
		public static string DebugFile
		{
			get { return myDbgBase.debugFile; }
			// The field is assigned before DebugFileSet runs, so the start lines that method
			// writes already go to the new file.
			set { myDbgBase.debugFile = value; myDbgBase.DebugFileSet(myDbgBase.debugFile); }
		}
		//---------------------------------------------------------------------------
		public static Outputs DebugOutputs
		{
			get { return myDbgBase.debugOutputs; }
			// The confirmation is written after the change, so it reaches only the newly selected
			// outputs; with None it appears nowhere.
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
			set { myDbgBase.linesPerFile = value; myDbgBase.WriteLine($"LinesPerFile set to '{myDbgBase.linesPerFile}'"); }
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
			// Write-only; the confirmation shows the delegate's ToString() text.
			set { myDbgBase.customOutput = value; myDbgBase.WriteLine($"CustomOutput set to '{myDbgBase.customOutput}'"); }
		}
		//---------------------------------------------------------------------------
		public static int Indent
		{
			get { return myDbgBase.indent; }
			set { myDbgBase.indent = value; myDbgBase.WriteLine($"Indent set to '{myDbgBase.indent}'"); }
		}
		//---------------------------------------------------------------------------
		public static Int32 MaxSessions
		{
			get { return myDbgBase.maxSessions; }
			set { myDbgBase.maxSessions = value; myDbgBase.WriteLine($"MaxSessions set to '{myDbgBase.maxSessions}'"); }
		}
		//---------------------------------------------------------------------------
		// WriteLine
		//
		//---------------------------------------------------------------------------
		public static void WriteLine() { WriteLine(""); }
		//-------------------------------------------------------------------------------
		public static void WriteLine(Object obj) { WriteLine(obj?.ToString()); }

		/// <summary>
		/// The object overloads have no caller attributes, so the caller info in the file log is
		/// filled in here inside MyDbg, not at the original call site; a null object becomes null
		/// text, logged as &lt;null&gt;.
		/// </summary>
		public static void WriteLine(ConsoleColor color, Object obj) { WriteLine(color, obj?.ToString()); }
		//-------------------------------------------------------------------------------
		public static void WriteLine(string text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			// White is the default colour, and the file log shows it as a blank colour column.
			WriteLine(ConsoleColor.White, text, memberName, sourceFilePath, sourceLineNumber);
		}


		public static void WriteLine(ConsoleColor color, string text,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0)
		{
			// myDbgBase is a public field that callers can replace; when it is null the line is
			// dropped without error.
			if (myDbgBase != null)
			{
				myDbgBase.WriteLine(color, text, memberName, sourceFilePath, sourceLineNumber);
			}
		}

	} // end class MyDbg
} // end namespace
