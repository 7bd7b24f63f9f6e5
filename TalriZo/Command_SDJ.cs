/*
 * Sends a request that is forced to the SetValues command type in its constructor, and accepts
 * only an exact "OK" reply; the get parser always returns false. A nested class exposes fixed
 * default settings, such as click measuring mode, tolerances of 10 and -10, and a maximum torque
 * of 999999.
 */
using ControllerCore766;

namespace TalriZo
{
    /// <summary>
    /// Set Default Jointname
    ///
    /// Set the name of the default job (joint name) used by measurements.
    /// </summary>
    public class Command_SDJ
        : AlredorCommand, IAlredorCommand
    {
        public class DefaultValues
        {
            public bool FixingDetection { get; } = false;
            public bool Multiplier { get; } = false;

            /// <summary>
            /// Unit and ExtensionLength have no initializer, so they stay at their type defaults.
            /// </summary>
            public Constants.Units Unit { get; }

            public double ExtensionLength { get; }
            public Constants.MeasuringMode MeasureMode { get; } = Constants.MeasuringMode.Click;
            public string JointName { get; } = "";
            public int PositiveTolerance { get; } = 10;
            public int NegativeTolerance { get; } = -10;
            public double MaxTorque { get; } = 999999;

            public DefaultValues() { }
        }

        /// <summary>
        /// Created once per command and read-only, so callers see the same default values every
        /// time.
        /// </summary>
        public DefaultValues Defaults { get; } = new DefaultValues();

        public Command_SDJ(SerialCore serialCore) : base(serialCore)
        {
            this.commandType = AlredorCommand.CommandTypes.SetValues;
        }


        protected override bool ParseResultFromSet(string result)
        {
            return (ResultString == "OK");
        }


        protected override bool ParseResultFromGet(string result)
        {
            return false;
        }
    }
}
