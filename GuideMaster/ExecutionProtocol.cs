using System;
using MyDebug;

namespace GuideMaster
{
    /// <summary>
    /// Sammelt den Protokolltext einer Ausführung zeilenweise
    /// und gibt ihn auf Wunsch im Debug-Output aus.
    /// </summary>
    class ExecutionProtocol
    {
        /// <summary>
        /// Holds the text built so far; it starts empty rather than null.
        /// </summary>
        public string protocol;

        public ExecutionProtocol()
        {
            protocol = "";
        }

        public void Append(string text)
        {
            // Every append ends with a newline, so shown text always has a trailing line break.
            protocol += text;
            protocol += Environment.NewLine;
        }

        public void Show()
        {
            MyDbg.WriteLine("-------------------------------------");
            MyDbg.WriteLine("Execution-Protocol");
            MyDbg.WriteLine("");
            MyDbg.WriteLine(protocol);
            MyDbg.WriteLine("-------------------------------------");
        }
    }
}
