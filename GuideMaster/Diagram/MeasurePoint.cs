/*
 * Holds one sample of a curve, its time, torque and angle, as set by the constructor.
 */
namespace GuideMaster.Diagram
{
    public class MeasurePoint
	{
		public double Time { get; set; }
		public double Torque { get; set; }
		public double Angle { get; set; }

		public MeasurePoint(double time, double torque, double angle)
		{
			Time = time;
			Torque = torque;
			Angle = angle;
		}
	}
}
