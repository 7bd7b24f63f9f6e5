/*
 * Integer tag that copies its value into StringValue as decimal text, so the inherited Tag
 * rendering shows the number.
 */
using AlredorBasics;
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class VxTagInt : VxTag
    {
        int intValue;
        public int IntValue
        {
            get => intValue;
            set
            {
                intValue = value;
                StringValue = value.ToString();
            }
        }

        public VxTagInt()
        {
        }
        public VxTagInt(int val)
        {
            IntValue = val;
        }

        public override bool Parse(XElement xe)
        {
            // The raw text is stored first, then the IntValue assignment rewrites StringValue from
            // the parsed number, replacing the original input.
            base.Parse(xe);

            IntValue = Parser.ParseInt(xe.Value);
            return true;
        }
        public override string ToString() => $"{Name}: {IntValue}";

    }
}
