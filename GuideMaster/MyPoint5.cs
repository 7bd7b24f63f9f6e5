/*
 * A 2D point whose X and Y are rounded to five decimals whenever they are set, so equality
 * compares the rounded values. ToString joins them with a semicolon.
 */
using MyDebug;
using System;
using System.Reflection.PortableExecutable;
using System.Windows;

namespace GuideMaster
{
    public class MyPoint5
    {
        public MyPoint5() { }
        public MyPoint5(double x, double y)
        {
            X = x;
            Y = y;
        }

        public MyPoint5(System.Windows.Point p) : this(p.X, p.Y) { }
        public MyPoint5(MyPoint5 p) : this(p.X, p.Y) { }

        public override string ToString()
        {
            return $"{X};{Y}";
        }

        double _x;
        public double X
        {
            get { return _x; }
            // Rounding happens on assignment, so 1.234567 is stored as 1.23457 and every
            // constructor stores rounded values too.
            set { _x = Math.Round(value,5); }
        }

        double _y;
        public double Y
        {
            get { return _y; }
            set { _y = Math.Round(value,5); }
        }

        /// <summary>
        /// Two null points compare equal. A null point never equals a non-null one, because the
        /// lifted comparison of null with a double is false.
        /// </summary>
        public static bool operator ==(MyPoint5 p1, MyPoint5 p2) => p1?.X == p2?.X && p1?.Y == p2?.Y;
        public static bool operator !=(MyPoint5 p1, MyPoint5 p2) => !(p1 == p2);
    }
}
