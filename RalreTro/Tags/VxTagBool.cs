/*
 * Boolean tag that copies its value into StringValue as "1" or "0", so the inherited Tag text
 * renders the flag.
 */
using AlredorBasics;
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class VxTagBool : VxTag
    {
        bool boolValue;
        public bool BoolValue
        {
            get => boolValue;
            set
            {
                boolValue = value;
                StringValue = value ? "1" : "0";
            }
        }

        public VxTagBool()
        {
        }
        public VxTagBool(bool val)
        {
            BoolValue = val;

        }

        public override bool Parse(XElement xe)
        {
            // The base call stores the raw text first, then the BoolValue assignment overwrites it
            // with "1" or "0".
            base.Parse(xe);
            BoolValue = Parser.ParseBoolInt(xe.Value);
            return true;
        }

    }

}
