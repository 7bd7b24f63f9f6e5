using AlredorBasics;

namespace TalriZo
{
    /// <summary>
    /// Transmission power 1 (min) to 8 (max): get "^TP", SET "^TP,&lt;power&gt;".
    /// </summary>
    public class Command__TP
        : AlredorCommand, IAlredorCommand
    {
        public int Power { get; private set; }

        public Command__TP(SerialCore serialCore) : base(serialCore)
        {
            CommandString = "^TP";
        }


        public Command__TP(SerialCore serialCore, int power) : this(serialCore)
        {
            CommandString += $",{power}";
        }


        protected override bool ParseResultFromGet(string result)
        {
            if (!Parser.ParseInt(result, out int power)) return false;
            Power = power;
            return true;
        }
    }
}
