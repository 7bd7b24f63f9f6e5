/*
 * Container tag whose Parse adds every recognised child element as a parsed child tag.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class CNT : VxTag
    {
        public CNT()
        { }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, AddElement);      // created elements are added
            return true;
        }
    }
}
