/*
 * Reads which key the device reports and stores it in KeyPressed. Only the get reply is parsed
 * here.
 */
using System;

namespace TalriZo
{
    public class Command_RKS
        : AlredorCommand, IAlredorCommand
    {
        public enum Keys
        {
            NONE = 0,
            MENU = 1,
            HOME = 2,
            TARE = 3,
            OK = 4,
            SK_STERN = 5,
        }

        public Keys KeyPressed { get; private set; }


        public Command_RKS(SerialCore serialCore) : base(serialCore) { }


        /// <summary>
        /// Accepts key names or numbers. On failure KeyPressed becomes NONE.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            Keys value;
            // Enum.TryParse is case-sensitive here, so "menu" fails. A number outside 0 to 5, such
            // as "9", still succeeds with an unnamed value.
            if (Enum.TryParse(result,out value))
            {
                KeyPressed = value;
                return true;
            }

            KeyPressed = Keys.NONE;
            return false;
        }
    }
}
