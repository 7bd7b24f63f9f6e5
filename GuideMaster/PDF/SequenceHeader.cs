/*
 * Data holder for a sequence's name, start and end times and parameter list. The constructor sets
 * an empty name, an empty list and DateTime.MinValue for both times.
 */
using System;
using System.Collections.Generic;

namespace GuideMaster.PDF
{
    public class SequenceHeader
    {
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public List<ParamInfo> ParamInfoList { get; set; }

        public SequenceHeader()
        {
            ParamInfoList = new List<ParamInfo>();
            Name = "";
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
        }
    }
}
