/*
 * Integer tag built from a step number, zero when none is given.
 */
namespace RalreTro.Tags
{
    public class BNR : VxTagInt
    {
        public BNR() : this(0)
        { }

        public BNR(int step) : base(step)
        { }
    }
}
