/*
 * Draws a white line with an arrowhead at its end point, and holds the data of a wheel-changing
 * order together with its per-wheel tightening results. ArrowLine combines a rotated triangle and
 * a line into one Path. Order keeps the form fields, checks them with IsValid and walks the
 * selected wheels with GetFirstSelectedWheelNumber and then GetNextSelectedWheelNumber, which
 * share the currentWheel cursor. TighteningResult stores one value and one status per wheel
 * position and reports each value's deviation from the target torque in percent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GuideMaster.EVBEVEL
{
    public class ArrowLine
	{
		// Properties
		public Shape LineShape { get; private set; }


		// Functions
		public ArrowLine(Point start, Point end)
		{
			LineShape = Create(start, end);
		}

		public ArrowLine(double startX, double startY, double endX, double endY)
		{
			LineShape = Create(new Point(startX, startY), new Point(endX, endY));
		}

		public Shape Create(Point p1, Point p2)
		{
			GeometryGroup geo = new GeometryGroup();

			// Direction from p1 to p2 in degrees.
			double angle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) * 180 / Math.PI;

			var arrow = new PathGeometry();
			var figure = new PathFigure();

			// Dividing by 1.0 places the tip exactly at p2.
			var point = new Point(p1.X + (p2.X - p1.X) / 1.0, p1.Y + (p2.Y - p1.Y) / 1.0);
			figure.StartPoint = point;

			// The head is first built pointing up, with its tip at the point and its base 7 below
			// and 6 wide.
			var linelr = new Point(point.X + 3, point.Y + 7);
			var linell = new Point(point.X - 3, point.Y + 7);
			var linesegmentr = new LineSegment();
			linesegmentr.Point = linelr;
			var linesegmentl = new LineSegment();
			linesegmentl.Point = linell;
			var linesegmentend = new LineSegment();
			linesegmentend.Point = point;
			figure.Segments.Add(linesegmentr);
			figure.Segments.Add(linesegmentl);
			figure.Segments.Add(linesegmentend);
			arrow.Figures.Add(figure);

			// Rotating by angle + 90 around the tip turns the head along the line: for a line
			// running right the angle is 0, the rotation is 90 degrees, and the base moves to the
			// left of the tip, so the head points right.
			arrow.Transform = new RotateTransform() { CenterX = point.X, CenterY = point.Y, Angle = angle + 90 };

			geo.Children.Add(arrow);

			var line = new LineGeometry();
			line.StartPoint = p1;
			line.EndPoint = p2;
			geo.Children.Add(line);


			var final = new Path()
			{
				Data = geo,
				StrokeThickness = 2
			};
			final.Stroke = Brushes.White;
			final.Fill = Brushes.White;

			return final;

		}
	}

	public class Order
	{
		// types and enums
		public enum WheelChangeMethod { Unset = -1, OneByOne = 0, Together = 1 };


		// Properties
		public string workerName;
		public string licensePlate;
		public double torque;
		public double tolerance;
		public WheelChangeMethod changeWheels;
		public Wheel.WheelType wheelType;
		public bool[] selectedWheels;
		public string comment;

		public Car car;
		public List<Wheel> wheels;

		// not serielzed private fields
		private int currentWheel;

		/// <summary>
		/// Selected wheels times the nuts per wheel. Unset or any other type counts as 4 nuts.
		/// </summary>
		public int NutsPerCar
		{
			get
			{
				// Example: three selected wheels of type FiveNuts give 3 × 5 = 15.
				return selectedWheels.Count(s => s) * wheelType switch
				{
					Wheel.WheelType.OneNut => 1,
					Wheel.WheelType.FourNuts => 4,
					Wheel.WheelType.FiveNuts => 5,
					_ => 4,
				};
			}
		}

		public Order()
		{
			workerName = "";
			licensePlate = "";
			comment = "";
			torque = 0;
			tolerance = 0;
			changeWheels = WheelChangeMethod.Unset;
			wheelType = Wheel.WheelType.Unset;
			// Four wheel flags, all selected by default.
			selectedWheels = new bool[4];
			Array.Fill(selectedWheels, true);
			currentWheel = -1;

			car = new Car(0);
		}

		/// <summary>
		/// Always builds four wheels regardless of selectedWheels, and replaces any earlier list.
		/// </summary>
		public void AddWheels()
		{
			wheels = new List<Wheel>();

			Wheel wh;
			for (int i = 0; i < 4; i++)
			{
				wh = new Wheel(wheelType, 0);
				wh.AddLines();
				wheels.Add(wh);
			}
		}

		public bool IsValid()
		{
			MyDebug.MyDbg.WriteLine($"IsValid: {workerName != ""} {licensePlate != ""} {torque != 0} {changeWheels != WheelChangeMethod.Unset} {wheelType != Wheel.WheelType.Unset} {selectedWheels.Count(s => s) > 0}");

			// Tolerance must be strictly between 0 and 20, and at least one wheel must be
			// selected.
			return workerName != "" && licensePlate != "" && torque != 0 && tolerance > 0 && tolerance < 20 && changeWheels != WheelChangeMethod.Unset && wheelType != Wheel.WheelType.Unset && selectedWheels.Count(s => s) > 0;
		}

		/// <summary>
		/// Returns -1 when no wheel is selected; this also resets the cursor used by
		/// GetNextSelectedWheelNumber.
		/// </summary>
		public int GetFirstSelectedWheelNumber()
		{
			currentWheel = Array.IndexOf(selectedWheels, true);
			return currentWheel;
		}

		public int GetNextSelectedWheelNumber()
		{
			// Example: flags true, false, true, true give 0, then 2, 3 and -1; after a -1 the next
			// call searches from index 0 again.
			currentWheel = Array.IndexOf(selectedWheels, true, currentWheel + 1);
			return currentWheel;
		}
	}

	public class TighteningResult
	{
		// Properties
		public List<double> values;
		public List<ResultStatus> statusList;

		private double torque;


		/// <summary>
		/// The lists are indexed by the integer value of Wheel.WheelPos.
		/// </summary>
		public double valueLeftFront => values[(int)Wheel.WheelPos.LeftFront];
		public double valueRightFront => values[(int)Wheel.WheelPos.RightFront];
		public double valueLeftBack => values[(int)Wheel.WheelPos.LeftBack];
		public double valueRightBack => values[(int)Wheel.WheelPos.RightBack];

		public double percentLeftFront => Percent((int)Wheel.WheelPos.LeftFront);
		public double percentRightFront => Percent((int)Wheel.WheelPos.RightFront);
		public double percentLeftBack => Percent((int)Wheel.WheelPos.LeftBack);
		public double percentRightBack => Percent((int)Wheel.WheelPos.RightBack);

		public bool okayLeftFront => statusList[(int)Wheel.WheelPos.LeftFront] == ResultStatus.Pass;
		public bool okayRightFront => statusList[(int)Wheel.WheelPos.RightFront] == ResultStatus.Pass;
		public bool okayLeftBack => statusList[(int)Wheel.WheelPos.LeftBack] == ResultStatus.Pass;
		public bool okayRightBack => statusList[(int)Wheel.WheelPos.RightBack] == ResultStatus.Pass;


		// Functions
		public TighteningResult()
		{
			// Four entries each, one per wheel position, starting at 0 and Unset.
			values = Enumerable.Repeat(0.0, 4).ToList();
			statusList = Enumerable.Repeat(ResultStatus.Unset, 4).ToList();
		}

		public TighteningResult(double torque) : this()
		{
			this.torque = torque;
		}

		private double Percent(int wheelNum)
		{
			// Signed deviation from the target torque in percent: a value of 110 against a torque
			// of 100 gives 10, and 95 gives -5.
			return ((values[wheelNum] - torque) / torque) * 100;
		}
	}
}
