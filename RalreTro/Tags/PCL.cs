/*
 * Tag that is either built from a timestamp, program and group numbers, a user name and an
 * optional channel, or parsed from XML. Built tags get their children in a fixed order.
 */
using System;
using System.Xml.Linq;

namespace RalreTro.Tags
{
    public class PCL : VxTag
    {
        public PCL()
        { }

        public PCL(DateTime msgDate, int progNum, int groupNum, string user, int? channel = null)
        {
            AddElement(new DAT(msgDate));
            AddElement(new TIM(msgDate));
            AddElement(new PRG(progNum));
            AddElement(new GNR(groupNum));
            AddElement(new USR(user));
            // The channel child appears only for a non-null channel, and KNR throws for values
            // outside 0..255.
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
