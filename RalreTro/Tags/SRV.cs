/*
 * Comes/goes status tag built from a ComesGoes value, or left at the base default.
 */
using static RalreTro.Tags.VxTagComesGoes;

namespace RalreTro.Tags
{
    public class SRV : VxTagComesGoes
    {
        public SRV() { }
        public SRV(ComesGoes cg) : base(cg) { }
    }
}
