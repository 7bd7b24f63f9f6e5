/*
 * Sends a torque-only tightening job and parses the device's four-field comma-separated result.
 * The job is either a single torque in units, or a set point with minimum and maximum integer
 * limits that go out as offsets. Torques arrive in thousandths and are kept both raw and scaled. A
 * wrong field count sets the status to NoJoint and fails the parse.
 */
using System;
using AlredorBasics;

namespace TalriZo
{
    public class Command_JNT
        : AlredorCommand, IAlredorCommand
    {
        TighteningResultStatus status;

        private enum JNT_Args
        {
            status,
            presentTorque,
            torqueSetPoint,
            timestamp,
        }
        /// <summary>
        /// The expected field count, 4, is taken from the enum.
        /// </summary>
        private int jNT_Args_Length = Enum.GetNames(typeof(JNT_Args)).Length;

        public Command_JNT(SerialCore serialCore) : base(serialCore) { }


        public Command_JNT(SerialCore serialCore, double torque) : this(serialCore)
        {
            // The device takes torque in thousandths, seven digits, rounded. For example, 12.5
            // becomes "0012500" and 32.3 "0032300".
            int setPoint = (int)Math.Round(torque * 1000.0);
            CommandString = $"{this.Name},{setPoint:D7}";
        }


        public Command_JNT(SerialCore serialCore, int minValue, int setPoint, int maxValue) : this(serialCore)
        {
            // For example, min 9000, set point 10000 and max 12000 give
            // ",0010000,+0002000,-0001000" after the name.
            CommandString = $"{this.Name},{setPoint:D7},+{maxValue - setPoint:D7},-{setPoint - minValue:D7}";
        }


        public Command_JNT(SerialCore serialCore, int minValue, int setPoint, int maxValue, int torqueFix, int angleFix) : this(serialCore, minValue, setPoint, maxValue)
        {
            // Both fix values must be non-zero. If either is zero, both fix fields are left out.
            if ((torqueFix != 0) && (angleFix != 0))
            {
                CommandString += $",{torqueFix:D7},{angleFix:D4}";
            }
        }

        public int PresentTorque_1000 { get; private set; }
        public int TorqueSetPoint_1000 { get; private set; }
        public TighteningResultStatus Status { get => status; private set => status = value; }
        public DateTime Timestamp { get; private set; }
        public double PresentTorque { get; private set; }
        public double TorqueSetPoint { get; private set; }
        protected override bool ParseResultFromSet(string s)
        {
            // A set request succeeds when the stored reply starts with "ParseOK". A null reply
            // fails.
            if (ResultString == null || ResultString.Left(7) != "ParseOK") return false;
            else return true;
        }

        protected override bool ParseResultFromGet(string s)
        {
            int value;

            string[] args = s.Split(',');
            // A mismatched reply is logged together with its first field, and then the status
            // becomes NoJoint.
            if (args.Length != jNT_Args_Length)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"JNT answered with {args.Length} instead of {jNT_Args_Length} arguments; args[0]: '{args[0]}'");
                status = TighteningResultStatus.NoJoint;
                return false;
            }

            // Each field is parsed on its own. A field that fails to parse keeps its previous
            // value, and the method still returns true.
            if (int.TryParse(args[(int)JNT_Args.status], out value))
            {
                this.status = (TighteningResultStatus)value;
            }

            if (int.TryParse(args[(int)JNT_Args.presentTorque], out value))
            {
                this.PresentTorque_1000 = value;
                // Converts thousandths to units: 12500 gives 12.5.
                this.PresentTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JNT_Args.torqueSetPoint], out value))
            {
                this.TorqueSetPoint_1000 = value;
                this.TorqueSetPoint = value / 1000.0;
            }

            if (int.TryParse(args[(int)JNT_Args.timestamp], out value))
            {
                // The field is read as Unix seconds, treated as UTC and converted to local time.
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeSeconds(value);
                this.Timestamp = dt.DateTime.ToLocalTime();
            }

            return true;
        }
    }
}
