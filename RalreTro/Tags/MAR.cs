/*
 * Tag with NAM, UNT and VAL children, either built from a label, a unit and a value or parsed from
 * XML.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class MAR : VxTag
    {
        public MAR()
        { }

        /// <summary>
        /// The unit is derived from the label through NAM.GetUnitFromLabel.
        /// </summary>
        public MAR(NAM.Label label, double value) : this(label, NAM.GetUnitFromLabel(label), value)
        { }

        public MAR(NAM.Label label, UNT.Unit unit, double value)
        {
            AddElement(new NAM(label));
            AddElement(new UNT(unit));
            // The number of decimals handed to VAL depends on the unit.
            AddElement(new VAL(value, UNT.GetDecimals(unit)));
        }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, CalledForEveryChild);
            return true;
        }

        void CalledForEveryChild(VxTag tag)
        {
            AddElement(tag);
        }
    }
}
