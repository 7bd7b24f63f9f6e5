/*
 * Tag grouping KNR, CSR and CLT children, either built from three ints or parsed from XML; GetVars
 * formats the three int fields.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class KAN : VxTag
    {
        int knr, csr, clt;

        public KAN()
        {}

        public KAN(int knr, int csr, int clt)
        {
            AddElement(new KNR(knr));
            AddElement(new CSR(csr));
            AddElement(new CLT(clt));
        }

        /// <summary>
        /// Each parsed child is appended through CalledForEveryChild, which forwards it to
        /// AddElement.
        /// </summary>
        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, CalledForEveryChild);
            return true;
        }

        void CalledForEveryChild(VxTag tag)
        {
            AddElement(tag);
        }

        public override string GetVars()
        {
            return $"knr:{knr}, csr:{csr}, clt:{clt}";
        }
    }
}
