/*
 * Comes/goes status tag built from a ComesGoes value, or left at the base default.
 */
using static RalreTro.Tags.VxTagComesGoes;

namespace RalreTro.Tags
{
    public class MGS : VxTagComesGoes
    {
        public MGS() { }
        public MGS(ComesGoes cg) : base(cg) { }
    }
}
