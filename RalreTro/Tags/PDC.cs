/*
 * Tag holding CIO and CNO children; ValueCIO and ValueCNO read them back by tag name and cast the
 * result to int.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class PDC : VxTag
    {
        public int ValueCIO { get { return (int)GetChildValue("CIO"); } }
        public int ValueCNO { get { return (int)GetChildValue("CNO"); } }

        public PDC()
        { }

        /// <summary>
        /// Tel_Init uses (1, 5), which are the DefaultValue constants of CIO and CNO.
        /// </summary>
        public PDC(int io, int nio)
        {
            AddElement(new CIO(io));
            AddElement(new CNO(nio));
        }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, AddElement);      // created elements are added
            return true;
        }
    }
}
