/*
 * Sends a tightening job and parses the device's comma-separated result. The job holds a final
 * torque with its tolerances, then an angle-start torque, then a final angle with its tolerances.
 * It carries the same values as Command_JAT, but with the torque block first. The result must hold
 * exactly the seven fields of the private enum, whose member order gives each field's index.
 * Torques arrive in thousandths and angles in tenths, and each is kept both raw and scaled. A
 * wrong field count sets the status to NoJoint and fails the parse.
 */
using System;
using AlredorBasics;

namespace TalriZo
{
    public class Command_JTA
        : AlredorCommand, IAlredorCommand
    {
        TighteningResultStatus status;

        private enum JTA_Args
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
        /// The expected field count, 7, is taken from the enum.
        /// </summary>
        private int jTA_Args_Length = Enum.GetNames(typeof(JTA_Args)).Length;

        public Command_JTA(SerialCore serialCore) : base(serialCore)
        {
        }


        public Command_JTA(SerialCore serialCore, int minTorque, int finalTorque, int maxTorque, int angleStartTorque, int minAngle, int finalAngle, int maxAngle) : this(serialCore)
        {
            // Sends the torque block first, as offsets. For example, min 9000, final 10000 and max
            // 11000 give ",0010000,+0001000,-0001000".
            CommandString = $"{this.Name},{finalTorque:D7},+{maxTorque-finalTorque:D7},-{finalTorque-minTorque:D7}";
            // The angle-start torque is next, padded to seven digits.
            CommandString += $",{angleStartTorque:D7}";
            // The angle block is last. For example, minAngle 80, finalAngle 90 and maxAngle 100
            // give ",0090,+0010,-0010".
            CommandString += $",{finalAngle:D4},+{maxAngle - finalAngle:D4},-{finalAngle - minAngle:D4}";
        }


        public Command_JTA(SerialCore serialCore, int minTorque, int finalTorque, int maxTorque, int angleStartTorque, int minAngle, int finalAngle, int maxAngle, int torqueFix, int angleFix) : this(serialCore, minTorque, finalTorque, maxTorque, angleStartTorque, minAngle, finalAngle, maxAngle)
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
            if (args.Length != jTA_Args_Length)
            {
                MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"JTA answered with {args.Length} instead of {jTA_Args_Length} arguments");
                status = TighteningResultStatus.NoJoint;
                return false;
            }

            // Each field is parsed on its own. A field that fails to parse keeps its previous
            // value, and the method still returns true.
            if (int.TryParse(args[(int)JTA_Args.status], out value))
            {
                this.status = (TighteningResultStatus)value;
            }

            if (int.TryParse(args[(int)JTA_Args.presentTorque], out value))
            {
                this.PresentTorque_1000 = value;
                // Converts thousandths to units: 12500 gives 12.5.
                this.PresentTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JTA_Args.torqueSetPoint], out value))
            {
                this.TorqueSetPoint_1000 = value;
                this.TorqueSetPoint = value / 1000.0;
            }

            if (int.TryParse(args[(int)JTA_Args.angleStartTorque], out value))
            {
                this.AngleStartTorque_1000 = value;
                this.AngleStartTorque = value / 1000.0;
            }

            if (int.TryParse(args[(int)JTA_Args.presentAngle], out value))
            {
                this.PresentAngle_10 = value;
                // Converts tenths to units: 905 gives 90.5.
                this.PresentAngle = value / 10.0;
            }

            if (int.TryParse(args[(int)JTA_Args.angleSetPoint], out value))
            {
                this.AngleSetpoint_10 = value;
                this.AngleSetpoint = value / 10.0;
            }

            if (int.TryParse(args[(int)JTA_Args.timestamp], out value))
            {
                // The field is read as Unix seconds, treated as UTC and converted to local time.
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeSeconds(value);
                this.Timestamp = dt.DateTime.ToLocalTime();
            }

            return true;
        }
    }
}
