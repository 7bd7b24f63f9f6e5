/*
 * Integer tag built from an int, or left to the base default.
 */
namespace RalreTro.Tags
{
    public class IIO : VxTagInt
    {
        public IIO()
        { }

        public IIO(int io) : base(io)
        { }
    }
}
