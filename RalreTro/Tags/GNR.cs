/*
 * Integer tag holding a number, zero when built without one.
 */
namespace RalreTro.Tags
{
    public class GNR : VxTagInt
    {
        public GNR() : base(0)
        { }

        public GNR(int num) : base(num)
        { }
    }
}
