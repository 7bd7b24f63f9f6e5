/*
 * Integer tag; DefaultValue 1 matches the count Tel_Init passes through PDC.
 */
namespace RalreTro.Tags
{
    public class CIO : VxTagInt
    {
        public const int DefaultValue = 1;

        public CIO()
        { }

        public CIO(int io) : base(io)
        { }
    }
}
