/*
 * Integer tag built from an int, or left to the base default.
 */
namespace RalreTro.Tags
{
    public class INO : VxTagInt
    {
        public INO()
        { }

        public INO(int io) : base(io)
        { }
    }
}
