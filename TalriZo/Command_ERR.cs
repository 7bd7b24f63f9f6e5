/*
 * Reads the device's error state and maps the text reply onto a flags enum, combining every known
 * error phrase found in it. A second constructor appends an argument to the command for a set
 * request; that reply is accepted when it starts with "OK", and the error state is cleared.
 */
using System;
using System.Linq;
using AlredorBasics;

namespace TalriZo
{
    public class Command_ERR
        : AlredorCommand, IAlredorCommand
    {
        [Flags]
        public enum Errors : int
        {
            NO_ERRORS = 0x0,
            OVER_LOAD = 0x0001,
            NO_MEMORY = 0x0002,
            ELECTRONIC_ERROR_3 = 0x0004,
            ELECTRONIC_ERROR_4 = 0x0008,
            OVER_VOLTAGE = 0x0010,
            SERVICE_HINT_LOADS = 0x0020,
            /// <summary>
            /// Kept apart from the device bits; it is assigned only when the reply names none of
            /// the known errors.
            /// </summary>
            Unknown = 0x40000000,
        }
        public Errors Error { get; private set; }


        public Command_ERR(SerialCore serialCore) : base(serialCore) { }


        public Command_ERR(SerialCore serialCore, string arg) : this(serialCore)
        {
            CommandString = Name + "," + arg;
        }


        protected override bool ParseResultFromSet(string result)
        {
            Error = Errors.NO_ERRORS;
            return (ResultString.Left(2) == "OK");
        }


        protected override bool ParseResultFromGet(string result)//"ERR"
        {
            Error = Errors.NO_ERRORS;
            // An exact "NO_ERRORS" reply returns early with no flags set.
            if (result == "NO_ERRORS") return true;

            // The checks are independent, so a reply holding both "OVERLOAD" and "NO MEMORY"
            // yields OVER_LOAD | NO_MEMORY, value 3.
            if (result.Contains("OVERLOAD")) Error |= Errors.OVER_LOAD;
            if (result.Contains("NO MEMORY")) Error |= Errors.NO_MEMORY;
            if (result.Contains("ELECTRONIC ERROR 3")) Error |= Errors.ELECTRONIC_ERROR_3;
            if (result.Contains("ELECTRONIC ERROR 4")) Error |= Errors.ELECTRONIC_ERROR_4;
            if (result.Contains("OVER-VOLTAGE ERROR")) Error |= Errors.OVER_VOLTAGE;
            if (result.Contains("SERVICE-HINT LOADS")) Error |= Errors.SERVICE_HINT_LOADS;

            // Any reply other than "NO_ERRORS" that matches no phrase becomes Unknown, including
            // an empty reply. This lets a caller tell unrecognised text from a clean state.
            if (Error == 0) Error = Errors.Unknown;

            return true;
        }
    }
}
