/*
 * Work-piece tag that keeps its data twice: as child tags and as a WorkPiece record of five
 * strings. The data constructors fill both at once. Parse instead replaces the record and fills it
 * while each parsed child tag is added. GetVars formats the record.
 */
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class PID : VxTag
    {
        /// <summary>
        /// Plain record of five strings; the copy constructor and Clone copy each field, so
        /// reassigning a field on the copy leaves the original unchanged.
        /// </summary>
        public class WorkPiece
        {
            public string prt;      // part Number
            public string pi1;      // optional info e.g km/h
            public string pi2;      // optional info e.g MPH
            public string stc;      // sequence controller e.g. DSC, ESC, Status
            public string seq;      // sequence number (dlink stuff)

            public WorkPiece()
            { }

            public WorkPiece(WorkPiece old)
            {
                prt = old.prt;
                pi1 = old.pi1;
                pi2 = old.pi2;
                stc = old.stc;
                seq = old.seq;
            }

            public WorkPiece Clone()
            {
                return new WorkPiece(this);
            }
        }

        /// <summary>
        /// Every constructor path runs PID(), so this is set before any data is written into it.
        /// </summary>
        public WorkPiece workPiece;

        public PID()
        {
            workPiece = new WorkPiece();
        }

        /// <summary>
        /// wp must not be null; its five fields go to the string constructor.
        /// </summary>
        public PID(WorkPiece wp) : this(wp.prt, wp.pi1, wp.pi2, wp.stc, wp.seq)
        { }

        public PID(string prt, string pi1, string pi2 = null, string stc = null, string seq = null) : this()
        {
            workPiece.prt = prt;
            workPiece.pi1 = pi1;
            workPiece.pi2 = pi2;
            workPiece.stc = stc;
            workPiece.seq = seq;

            // PRT and PI1 are always added, even for null text, while the other three are added
            // only when non-null. For example, PID("A1", "x") gets two children and null record
            // fields for pi2, stc and seq.
            AddElement(new PRT(prt));
            AddElement(new PI1(pi1));
            if(pi2 != null)
                AddElement(new PI2(pi2));
            if (stc != null)
                AddElement(new STC(stc));
            if (seq != null)
                AddElement(new SEQ(seq));
        }

        public override bool Parse(XElement xe)
        {
            // A fresh record keeps earlier constructor or parse values from mixing in; children
            // are still appended through AddElement.
            workPiece = new WorkPiece();
            VxParse.GetAllChilds(xe, CalledForEveryChild);
            return true;
        }

        void CalledForEveryChild(VxTag tag)
        {
            AddElement(tag);

            string value = tag.StringValue;
            // Tag names other than these five leave the record untouched but remain children,
            // because AddElement has already run.
            switch (tag.Name)
            {
                default:   return;
                case "PRT": workPiece.prt = value; return;
                case "PI1": workPiece.pi1 = value; return;
                case "PI2": workPiece.pi2 = value; return;
                case "STC": workPiece.stc = value; return;
                case "SEQ": workPiece.seq = value; return;
            }
        }

        public override string GetVars()
        {
            return "prt:"+workPiece.prt + ", pi1:"+workPiece.pi1 + ", pi2:"+workPiece.pi2 + ", stc:"+workPiece.stc + ", seq:"+workPiece.seq;
        }
    }
}
