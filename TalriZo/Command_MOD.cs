/*
 * Sets or reads the device's measuring mode, translating between the MeasuringMode enum and the
 * codes "peak", "clic" and "trck". A set reply of the form "OK,<code>" is handed to the get
 * parser. A successful set therefore also records the mode that the device reports back.
 */
using AlredorBasics;
using static ControllerCore766.Constants;

namespace TalriZo
{
    /// <summary>
    /// SET MOD,peak|clic|trck
    /// </summary>
    public class Command_MOD
        : AlredorCommand, IAlredorCommand
    {
        public MeasuringMode MeasureMode { get; private set; }

        public Command_MOD(SerialCore serialCore) : base(serialCore) { }


        public Command_MOD(SerialCore serialCore, MeasuringMode mode) : base(serialCore)
        {
            // A mode outside the three cases, such as Undefined, sends the name followed by a
            // comma and an empty parameter.
            string cmdPara = "";
            switch (mode)
            {
                case MeasuringMode.Click: cmdPara = "clic"; break;
                case MeasuringMode.Peak: cmdPara = "peak"; break;
                case MeasuringMode.Track: cmdPara = "trck"; break;
            }

            CommandString = Name + "," + cmdPara;
        }


        protected override bool ParseResultFromSet(string s)
        {
            // Reset first, so a rejected reply leaves Undefined rather than an earlier mode.
            MeasureMode = MeasuringMode.Undefined;

            if (ResultString.Left(2) == "OK")
            {
                // Skips "OK" and its separator. The get parser's result is not used, so an
                // unrecognised code still returns true while the mode stays Undefined.
                ParseResultFromGet(ResultString.Right(ResultString.Length - 3));
                return true;
            }

            return false;
        }


        protected override bool ParseResultFromGet(string s)
        {
            switch (s)
            {
                case "peak": MeasureMode = MeasuringMode.Peak; break;
                case "clic": MeasureMode = MeasuringMode.Click; break;
                case "trck": MeasureMode = MeasuringMode.Track; break;
                default: 
                    MeasureMode = MeasuringMode.Undefined;
                    return false;
            }

            return true;
        }
    }
}
