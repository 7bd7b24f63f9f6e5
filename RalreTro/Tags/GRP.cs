/*
 * Group tag that is either built from a fixed, ordered set of child tags or parsed from XML.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class GRP : VxTag
    {
        public GRP()
        {}

        /// <summary>
        /// Children are added in this order; PNR, VEN, TYP, TCI and GNR take their own defaults,
        /// and the rest come from the arguments.
        /// </summary>
        public GRP(string snr, string vnr, string ipa, string sbz, int cio, int cno)
        {
            AddElement(new PNR());
            AddElement(new VEN());
            AddElement(new TYP());
            AddElement(new SNR(snr));
            AddElement(new VNR(vnr));
            AddElement(new TCI());
            AddElement(new IPA(ipa));
            AddElement(new SBZ(sbz));
            AddElement(new CIO(cio));
            AddElement(new CNO(cno));
            AddElement(new GNR());
        }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, AddElement);      // created elements are added
            return true;
        }
    }
}
