using System;
using System.Xml.Serialization;

namespace GuideMaster.Database
{
	[Serializable]
	public class GmResultValues
	{
		// Properties

		public ResultStatus Status { get; set; }

		public double FinalTorque { get; set; }
		public double FinalAngle { get; set; }

		// start and end time of the test, not just of the end transmission
		public DateTime ExecutionTimeStart { get; set; }
		public DateTime ExecutionTimeEnd { get; set; }

		/// <summary>
		/// Only Pass counts; Unset and every other status read as not passed.
		/// </summary>
		public bool TighteningPassed
		{
			get { return Status == ResultStatus.Pass; }
		}


		// Functions

		// object initializer needs to be parameterless
		public GmResultValues() { }

		/// <summary>
		/// ExecutionTimeEnd is stamped with the local time at construction, so create this when the
		/// result arrives.
		/// </summary>
		public GmResultValues(DateTime executionStartTime, ResultStatus status, double torque, double angle)
		{
			Status = status;

			FinalTorque = torque;
			FinalAngle = angle;

			ExecutionTimeStart = executionStartTime;
			ExecutionTimeEnd = DateTime.Now;
		}
	}
}
