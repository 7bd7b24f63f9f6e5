/*
 * Text tag that is either built from a prefix text, a newline and the given tag's content wrapped
 * in a CDATA section, or parsed from an element's text, where XElement.Value joins all descendant
 * text into one string.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class COD : VxTag
    {
        public COD()
        { }

        public COD(string text, VxTag tag) : base(text + "\n<![CDATA[" + tag.GetContent() + "]]>")
        { }

        public override bool Parse(XElement xe)
        {
            StringValue = xe.Value;
            return true;
        }

        void CalledForEveryChild(VxTag tag)
        {
            AddElement(tag);
        }
    }
}
