/*
 * Message record tag that is either built from message data or parsed from XML. Built records get
 * the children DAT, TIM, MCL, MGC, MGT and MGS in that order, plus an optional KNR.
 */
using System;
using System.Xml.Linq;

namespace RalreTro.Tags
{
    using static VxTagComesGoes;

    public class MSG : VxTagComesGoes
    {
        public MSG()
        { }

        public MSG(ComesGoes cg) : base(cg)
        { }

        /// <summary>
        /// The timestamp is DateTime.Now and the text comes from VxGlobal.GetStwMessageText before
        /// the full constructor runs.
        /// </summary>
        public MSG(VxGlobal.ErrorClass msgClass, VxGlobal.StwMessageCode msgCode, ComesGoes msgStatus, int? channel = null)
                            : this(DateTime.Now, msgClass, msgCode, VxGlobal.GetStwMessageText(msgCode), msgStatus, channel)
        { }

        public MSG(DateTime msgDate, VxGlobal.ErrorClass msgClass, VxGlobal.StwMessageCode msgCode, string msgText, ComesGoes msgStatus, int? channel = null)
        {
            AddElement(new DAT(msgDate));
            AddElement(new TIM(msgDate));
            AddElement(new MCL(msgClass));
            AddElement(new MGC(msgCode));
            AddElement(new MGT(msgText));
            AddElement(new MGS(msgStatus));
            // KNR is added only for a non-null channel, and it throws for values outside 0..255.
            if (channel != null)
                AddElement(new KNR((int)channel));
        }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, AddElement);      // created elements are added
            return true;
        }
    }
}
