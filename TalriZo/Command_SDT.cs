/*
 * Sets or reads a time value in seconds on the device. The set form sends it zero-padded to four
 * digits, and the number in the reply is stored in Seconds.
 */
using System;
using AlredorBasics;

namespace TalriZo
{
    public class Command_SDT
        : AlredorCommand, IAlredorCommand
    {
        public int Seconds { get; private set; }


        public Command_SDT(SerialCore serialCore) : base(serialCore) 
        {
            CommandString = Name;
        }


        public Command_SDT(SerialCore serialCore, int seconds) : this(serialCore) 
        {
            // For example, 90 becomes "0090". Values above 9999 simply print with more digits.
            CommandString = $"{Name},{seconds:D4}";
        }


        protected override bool ParseResultFromSet(string result)
        {
            // -1 marks no value, so a reply without OK leaves Seconds at -1.
            Seconds = -1;
            // The reply looks like "OK,<value>".
            if (ResultString.Left(2) == "OK")
            {
                // Right(Length - 3) drops "OK" and its separator.
                ParseResultFromGet(ResultString.Right(ResultString.Length - 3));

                return true;
            }

            return false;
        }


        /// <summary>
        /// Accepts either "&lt;seconds&gt;" or "&lt;x&gt;,&lt;seconds&gt;", taking the last field.
        /// Any other field count leaves Seconds unchanged.
        /// </summary>
        protected override bool ParseResultFromGet(string result)
        {
            string[] args = result.Split(',');
            switch (args.Length)
            {
                case 1: Seconds = AlredorBasics.Parser.ParseInt(args[0]); break;
                case 2: Seconds = AlredorBasics.Parser.ParseInt(args[1]); break;
            }

            return true;
        }
    }
}
