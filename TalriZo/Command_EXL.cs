/*
 * Sets or reads the extension length, which it exchanges with the device as an integer in tenths.
 * The length can be given directly, or looked up from a wrench size or a wrench type in two static
 * tables. Both lookups fall back to the size-4 entry when the key is missing. A set reply of the
 * form "OK,<value>" is handed to the get parser, which divides by ten.
 */
using System.Collections.Generic;
using AlredorBasics;

namespace TalriZo
{
    public class Command_EXL
        : AlredorCommand, IAlredorCommand
    {
        /// <summary>
        /// Default extension length per wrench size. Sizes not listed use the entry for size 4.
        /// </summary>
        static Dictionary<int, double> extLengths =
            new Dictionary<int, double>
            {
                { 1, 17.5 },
                { 2, 17.5 },
                { 4, 17.5 },
                { 6, 17.5 },
               { 10, 17.5 },
               { 20, 25.0 },
               { 40, 25.0 },
               { 65, 55.0 },
               { 80, 55.0 },
              { 100, 55.0 },
            };

        /// <summary>
        /// Holds the same lengths keyed by wrench type. A type not listed falls back to the size-4
        /// entry of extLengths, not of this table.
        /// </summary>
        static Dictionary<ControllerCore766.Wrench.WrenchType, double> extTypes =
            new Dictionary<ControllerCore766.Wrench.WrenchType, double>
            {
                { ControllerCore766.Wrench.WrenchType.Wrench766_1, 17.5 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_2, 17.5 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_4, 17.5 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_6, 17.5 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_10, 17.5 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_20, 25.0 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_40, 25.0 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_65, 55.0 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_80, 55.0 },
                { ControllerCore766.Wrench.WrenchType.Wrench766_100, 55.0 },
            };

        public double ExtensionLength { get; private set; }


        public Command_EXL(SerialCore serialCore) : base(serialCore) { }


        public Command_EXL(SerialCore serialCore, double length) : this(serialCore)
        {
            // The length goes out in tenths, truncated and zero-padded to four digits. For
            // example, 17.5 becomes "0175" and 25.04 becomes "0250".
            CommandString = $"{Name},{(int)(length*10):D4}";
        }


        /// <summary>
        /// A size not in the table, for example 3, gets 17.5 from the size-4 entry, so the command
        /// ends in "0175".
        /// </summary>
        public Command_EXL(SerialCore serialCore, int wrenchSize) : this(serialCore, GetDefaultExtensionLength(wrenchSize))
        {
        }


        public Command_EXL(SerialCore serialCore, ControllerCore766.Wrench.WrenchType wrenchType) : this(serialCore, GetDefaultExtensionLength(wrenchType))
        {
        }


        protected override bool ParseResultFromSet(string result)
        {
            // Cleared first, so a rejected reply leaves zero rather than an earlier value.
            ExtensionLength = 0;
            // The reply looks like "OK,<value>". The part after "OK" and its separator is parsed.
            if (ResultString.Left(2) == "OK")
            {
                ParseResultFromGet(ResultString.Right(ResultString.Length - 3));
                return true;
            }
            return false;
        }


        protected override bool ParseResultFromGet(string result)
        {
            double value;

            if (double.TryParse(result, out value))
            {
                // Converts tenths back to a length: "175" gives 17.5. A reply that does not parse
                // keeps the previous value, and the method still returns true.
                ExtensionLength = value / 10.0;
            }

            return true;
        }


        private static double GetDefaultExtensionLength(int size)
        {
            double value;
            if (extLengths.TryGetValue(size, out value)) return value;
            else return extLengths[4];
        }


        private static double GetDefaultExtensionLength(ControllerCore766.Wrench.WrenchType wrenchType)
        {
            double length;
            if (extTypes.TryGetValue(wrenchType, out length)) return length;
            else return extLengths[4];
        }
    }
}
