/*
 * Sends a tightening job made of a torque set point and a final angle with its tolerances, and
 * parses the device's comma-separated result. The result must hold exactly the six fields of the
 * private enum, which has no torque set point. The enum's member order gives each field's index.
 * Torques arrive in thousandths and angles in tenths, and each is kept both raw and scaled. A
 * wrong field count sets the status to NoJoint and fails the parse.
 */
using System;
using AlredorBasics;

namespace TalriZo
{
    public class Command_JNA
        : AlredorCommand, IAlredorCommand
    {
        TighteningResultStatus status;

        private enum JNA_Args
        {
            status,
            presentTorque,
            angleStartTorque,
            presentAngle,
            angleSetPoint,
            timestamp,
        }
        /// <summary>
        /// The expected field count, 6, is taken from the enum, so the check follows its members.
        /// </summary>
        private int jNA_Args_Length = Enum.GetNames(typeof(JNA_Args)).Length;

        public Command_JNA(SerialCore serialCore) : base(serialCore) { }


        public Command_JNA(SerialCore serialCore, int setPoint, int minAngle, int angle, int maxAngle) : base(serialCore)
        {
            // For example, setPoint 5000, minAngle 40, angle 45 and maxAngle 50 give
            // ",0005000,0045,+0005,-0005" after the name.
            CommandString = $"{this.Name},{setPoint:D7},{angle:D4},+{maxAngle - angle:D4},-{angle - minAngle:D4}";
        }


        public Command_JNA(SerialCore serialCore, int setPoint, int minAngle, int angle, int maxAngle, int torqueFix, int angleFix) : this(serialCore, setPoint, minAngle, angle, maxAngle)
        {
            // Both fix values must be non-zero. If either is zero, both fix fields are left out.
            if ((torqueFix != 0) && (angleFix != 0))
            {
                CommandString += $",{torqueFix:D7},{angleFix:D4}";
            }
        }

        public int PresentTorque_1000 { get; private set; }
        public int AngleStartTorque_1000 { get; private set; }
        public int PresentAngle_10 { get; private set; }
        public int AngleSetpoint_10 { get; private set; }
        public TighteningResultStatus Status { get => status; private set => status = value; }
        public DateTime Timestamp { get; private set; }

        public double PresentTorque { get; private set; }
        public double AngleStartTorque { get; private set; }
        public double PresentAngle { get; private set; }
        public double AngleSetpoint { get; private set; }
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
            // The count must match exactly; extra or missing fields reject the whole reply.
            if (args.Length != jNA_Args_Length)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"JNA answered with {args.Length} instead of {jNA_Args_Length} arguments");
                status = TighteningResultStatus.NoJoint;
                return false;
            }

            // Each field is parsed on its own. A field that fails to parse keeps its previous
            // value, and the method still returns true.
            if (int.TryParse(args[(int)JNA_Args.status], out value))
            {
                this.status = (TighteningResultStatus)value;
            }

            if (int.TryParse(args[(int)JNA_Args.presentTorque], out value))
            {
                this.PresentTorque_1000 = value;
                // Converts thousandths to units: 5000 gives 5.0.
                this.PresentTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JNA_Args.angleStartTorque], out value))
            {
                this.AngleStartTorque_1000 = value;
                this.AngleStartTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JNA_Args.presentAngle], out value))
            {
                this.PresentAngle_10 = value;
                // Converts tenths to units: 452 gives 45.2.
                this.PresentAngle = value / 10.0;
            }

            if (int.TryParse(args[(int)JNA_Args.angleSetPoint], out value))
            {
                this.AngleSetpoint_10 = value;
                this.AngleSetpoint = value / 10.0;
            }

            if (int.TryParse(args[(int)JNA_Args.timestamp], out value))
            {
                // The field is read as Unix seconds, treated as UTC and converted to local time.
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeSeconds(value);
                this.Timestamp = dt.DateTime.ToLocalTime();
            }

            return true;
        }
    }
}
