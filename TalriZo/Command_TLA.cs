namespace TalriZo
{
    /// <summary>
    /// Angle tolerances in percent: SET TLA,&lt;low&gt;,&lt;high&gt;; the reply to the bare command
    /// is "&lt;low&gt;,&lt;high&gt;". Same form as TLT; the command name comes from the class name.
    /// </summary>
    public class Command_TLA
        : Command_TLT
    {
        public Command_TLA(SerialCore serialCore) : base(serialCore) { }


        public Command_TLA(SerialCore serialCore, int low, int high) : base(serialCore, low, high) { }
    }
}
