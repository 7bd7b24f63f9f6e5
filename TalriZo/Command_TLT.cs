using AlredorBasics;

namespace TalriZo
{
    /// <summary>
    /// Torque tolerances in percent: SET TLT,&lt;low&gt;,&lt;high&gt;; the reply to the bare command
    /// is "&lt;low&gt;,&lt;high&gt;".
    /// </summary>
    public class Command_TLT
        : AlredorCommand, IAlredorCommand
    {
        public int ToleranceLow { get; private set; }
        public int ToleranceHigh { get; private set; }

        public Command_TLT(SerialCore serialCore) : base(serialCore) { }


        public Command_TLT(SerialCore serialCore, int low, int high) : this(serialCore)
        {
            CommandString = $"{Name},{low},{high}";
        }


        /// <summary>
        /// Two integer fields, or false.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            if (args.Length != 2 || !Parser.ParseInt(args[0], out int low) || !Parser.ParseInt(args[1], out int high)) return false;

            ToleranceLow = low;
            ToleranceHigh = high;
            return true;
        }
    }
}
