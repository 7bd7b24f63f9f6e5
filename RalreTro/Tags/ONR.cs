using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class ONR : VxTag
    {
        public ONR()
        { }

        // only a wrapper-tag
        public override bool Parse(XElement xe)
        {
            // Children with an unknown tag name are dropped.
            VxParse.GetAllChilds(xe, AddElement);      // created elements are added
            return true;
        }
    }
}
