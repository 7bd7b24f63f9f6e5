/*
 * Integer tag; DefaultValue 5 matches the count Tel_Init passes through PDC.
 */
namespace RalreTro.Tags
{
    public class CNO : VxTagInt
    {
        public const int DefaultValue = 5;

        public CNO()
        { }

        public CNO(int io) : base(io)
        { }
    }
}
