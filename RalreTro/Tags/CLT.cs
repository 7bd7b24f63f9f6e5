/*
 * Integer tag holding a count, zero when built without one.
 */
namespace RalreTro.Tags
{
    public class CLT : VxTagInt
    {
        public CLT() : this(0)
        { }

        public CLT(int count) : base(count)
        { }
    }
}
