/*
 * Integer tag holding a count, zero when built without one.
 */
namespace RalreTro.Tags
{
    public class CSR : VxTagInt
    {
        public CSR() : this(0)
        { }

        public CSR(int count) : base(count)
        { }
    }
}
