/*
 * Wraps a step-name string tag. The value is either the two-letter code looked up from a StepName
 * value, or a raw string passed to the base with the MaxLen limit.
 */
using System.Collections.Generic;

namespace RalreTro.Tags
{
    public class BAP : VxTag
    {
        /// <summary>
        /// Two characters, the length of every non-empty code in stepNames.
        /// </summary>
        public const int MaxLen = 2;

        public enum StepName { Undefined, Anlaufstufe, Findestufe, Wartestufe, Lösestufe, Kompensationsstufe, Entspannstufe, Zusatzsstufe, Voranzugstufe, Endanzugstufe }

        /// <summary>
        /// Lookup used by the StepName constructor; BAP(StepName.Findestufe) carries "FS", and
        /// BAP(StepName.Undefined) carries the empty string.
        /// </summary>
        static readonly Dictionary<StepName, string> stepNames = new Dictionary<StepName, string>
        {
            { StepName.Undefined,          "" },
            { StepName.Anlaufstufe,        "AS" },
            { StepName.Findestufe,         "FS" },
            { StepName.Wartestufe,         "WS" },
            { StepName.Lösestufe,          "LS" },
            { StepName.Kompensationsstufe, "KS" },
            { StepName.Entspannstufe,      "RS" },
            { StepName.Zusatzsstufe,       "ZS" },
            { StepName.Voranzugstufe,      "VS" },
            { StepName.Endanzugstufe,      "ES" }
        };

        public BAP()
        { }

        /// <summary>
        /// Unlike the string constructor, this path passes no MaxLen to the base.
        /// </summary>
        public BAP(StepName status) : base(stepNames[status])
        { }

        public BAP(string s) : base(s, MaxLen)
        {}
    }
}
