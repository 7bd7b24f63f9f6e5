/*
 * Boolean tag that also keeps its value in the public lsn field, which GetVars reports.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    // used for parsing, but also created (e.g. Tel_Init)
    public class LSN : VxTagBool
    {
        public bool lsn;

        public LSN()
        { }

        public LSN(bool noLoosen) : base(noLoosen)
        {
            lsn = noLoosen;
        }

        public override bool Parse(XElement xe)
        {
            // The base parse sets BoolValue, which is then copied so that lsn matches the parsed
            // element.
            base.Parse(xe);
            lsn = BoolValue;
            return true;
        }

        public override string GetVars()
        {
            return $"lsn:{lsn}";
        }
    }
}
