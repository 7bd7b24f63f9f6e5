/*
 * Sends a tightening job and parses the device's comma-separated result. The job holds an
 * angle-start torque, then a final angle with its tolerances, then a final torque with its
 * tolerances, and the tolerances go out as offsets from the final values. The result must hold
 * exactly the seven fields of the private enum, whose member order gives each field's index.
 * Torques arrive in thousandths and angles in tenths, and each is kept both raw and scaled. A
 * wrong field count sets the status to NoJoint and fails the parse.
 */
using System;
using AlredorBasics;

namespace TalriZo
{
    public class Command_JAT
        : AlredorCommand, IAlredorCommand
    {
        TighteningResultStatus status;

        private enum JAT_Args
        {
            status,
            presentTorque,
            torqueSetPoint,
            angleStartTorque,
            presentAngle,
            angleSetPoint,
            timestamp,
        }
        /// <summary>
        /// The expected field count, 7, is taken from the enum, so adding a member changes the
        /// check.
        /// </summary>
        private int jAT_Args_Length = Enum.GetNames(typeof(JAT_Args)).Length;

        public Command_JAT(SerialCore serialCore) : base(serialCore)
        {
        }


        public Command_JAT(SerialCore serialCore, int minTorque, int finalTorque, int maxTorque, int angleStartTorque, int minAngle, int finalAngle, int maxAngle) : this(serialCore)
        {
            // The angle-start torque comes first, unlike Command_JTA, which sends the torque block
            // first.
            CommandString = $"{this.Name},{angleStartTorque:D7}";
            // Sends the angle tolerances as signed offsets. For example, minAngle 80, finalAngle
            // 90 and maxAngle 100 give ",0090,+0010,-0010".
            CommandString += $",{finalAngle:D4},+{maxAngle - finalAngle:D4},-{finalAngle - minAngle:D4}";
            // Torque works the same way with seven digits: min 9000, final 10000 and max 11000
            // give ",0010000,+0001000,-0001000".
            CommandString += $",{finalTorque:D7},+{maxTorque - finalTorque:D7},-{finalTorque - minTorque:D7}";
        }


        public Command_JAT(SerialCore serialCore, int minTorque, int finalTorque, int maxTorque, int angleStartTorque, int minAngle, int finalAngle, int maxAngle, int torqueFix, int angleFix) : this(serialCore, minTorque, finalTorque, maxTorque, angleStartTorque, minAngle, finalAngle, maxAngle)
        {
            // Both fix values must be non-zero. If either is zero, both fix fields are left out.
            if ((torqueFix != 0) && (angleFix != 0))
            {
                CommandString += $",{torqueFix:D7},{angleFix:D4}";
            }
        }

        public int PresentTorque_1000 { get; private set; }
        public int TorqueSetPoint_1000 { get; private set; }
        public int AngleStartTorque_1000 { get; private set; }
        public int PresentAngle_10 { get; private set; }
        public int AngleSetpoint_10 { get; private set; }
        public TighteningResultStatus Status { get => status; private set => status = value; }
        public DateTime Timestamp { get; private set; }

        public double PresentTorque { get; private set; }
        public double TorqueSetPoint { get; private set; }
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
            if (args.Length != jAT_Args_Length)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"JAT answered with {args.Length} instead of {jAT_Args_Length} arguments");
                status = TighteningResultStatus.NoJoint;
                return false;
            }

            // Each field is parsed on its own. A field that fails to parse keeps its previous
            // value, and the method still returns true.
            if (int.TryParse(args[(int)JAT_Args.status], out value))
            {
                this.status = (TighteningResultStatus)value;
            }

            if (int.TryParse(args[(int)JAT_Args.presentTorque], out value))
            {
                this.PresentTorque_1000 = value;
                // Converts thousandths to units: 12500 gives 12.5.
                this.PresentTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JAT_Args.torqueSetPoint], out value))
            {
                this.TorqueSetPoint_1000 = value;
                this.TorqueSetPoint = value / 1000.0;
            }

            if (int.TryParse(args[(int)JAT_Args.angleStartTorque], out value))
            {
                this.AngleStartTorque_1000 = value;
                this.AngleStartTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JAT_Args.presentAngle], out value))
            {
                this.PresentAngle_10 = value;
                // Converts tenths to units: 905 gives 90.5.
                this.PresentAngle = value / 10.0;
            }

            if (int.TryParse(args[(int)JAT_Args.angleSetPoint], out value))
            {
                this.AngleSetpoint_10 = value;
                this.AngleSetpoint = value / 10.0;
            }

            if (int.TryParse(args[(int)JAT_Args.timestamp], out value))
            {
                // The field is read as Unix seconds, treated as UTC and converted to local time.
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeSeconds(value);
                this.Timestamp = dt.DateTime.ToLocalTime();
            }

            return true;
        }
    }
}
