/*
 * Defines the error record tag ERR together with the text, status and wrapper tags ERT, EST and
 * EVT. An ERR is either built from error data, which becomes a fixed order of child tags, or
 * filled by Parse from the child elements of an XML element. The shorter constructor looks up the
 * error text from the code and then delegates to the full one.
 */
using System;
using System.Xml.Linq;
using RalreTro.Tags;                       // for ComesGoes

namespace RalreTro.Tags
{
    public class ERR : VxTag
    {
        public ERR()
        { }

        /// <summary>
        /// The text comes from VxGlobal.GetStwErrorText(errCode); every other argument is forwarded
        /// unchanged.
        /// </summary>
        public ERR(DateTime errDate, VxGlobal.ErrorClass errClass, VxGlobal.StwErrorCode errCode, VxTagComesGoes.ComesGoes errStatus, int? channel = null)
                                   : this(errDate, errClass, errCode, VxGlobal.GetStwErrorText(errCode), errStatus, channel)
        { }

        public ERR(DateTime errDate, VxGlobal.ErrorClass errClass, VxGlobal.StwErrorCode errCode, string errText, 
                          VxTagComesGoes.ComesGoes errStatus, int? channel = null)
        {
            AddElement(new DAT(errDate));
            AddElement(new TIM(errDate));
            AddElement(new ECL(errClass));
            AddElement(new ERC(errCode));
            AddElement(new ERT(errText));
            AddElement(new EST(errStatus));
            // The channel child is added only when a channel is given; KNR throws for a channel
            // outside 0..255, which makes the whole constructor fail.
            if (channel != null)
                AddElement(new KNR((int)channel));
        }

        public override bool Parse(XElement xe)
        {
            VxParse.GetAllChilds(xe, AddElement);
            return true;
        }
    }
}

namespace RalreTro.Tags
{
    public class ERT : VxTag
    {
        /// <summary>
        /// Maximum length passed to the base together with the error text.
        /// </summary>
        public const int MaxLen = 64;
        public ERT() {}
        public ERT(string s) : base(s, MaxLen) { }
    }
}

namespace RalreTro.Tags
{
    using static VxTagComesGoes;

    public class EST : VxTagComesGoes
    {
        public EST() { }
        public EST(ComesGoes cg) : base(cg) { }
    }
}

namespace RalreTro.Tags
{
    public class EVT : VxTag
    {
        public EVT()
        { }

        // only a wrapper-tag
        public override bool Parse(XElement evtElement)
        {
            VxParse.GetAllChilds(evtElement, AddElement);      // created elements are added
            return true;
        }
    }
}
