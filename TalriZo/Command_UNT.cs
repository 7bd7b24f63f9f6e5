using System.Linq;
using AlredorBasics;
using static ControllerCore766.Constants;

namespace TalriZo
{
    /// <summary>
    /// SET UNT,Nm|in lb|ft lb (the texts of Constants.unitCmdList)
    /// </summary>
    public class Command_UNT
        : AlredorCommand, IAlredorCommand
    {
        public Units Unit { get; private set; }

        public Command_UNT(SerialCore serialCore) : base(serialCore) { }


        public Command_UNT(SerialCore serialCore, Units unit) : this(serialCore)
        {
            CommandString = Name + "," + unitCmdList[unit];
        }


        /// <summary>
        /// The reply looks like "OK" or "OK,&lt;unit&gt;"; an echoed unit is parsed.
        /// </summary>
        protected override bool ParseResultFromSet(string result)
        {
            if (result.Left(2) != "OK") return false;
            ParseResultFromGet(result.Right(result.Length - 3));
            return true;
        }


        /// <summary>
        /// Only the exact unit texts are accepted.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            if (!unitCmdList.ContainsValue(result)) return false;
            Unit = unitCmdList.First(u => u.Value == result).Key;
            return true;
        }
    }
}
