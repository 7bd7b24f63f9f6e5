/*
 * Integer tag holding a StwMessageCode as its int value, noCode by default.
 */
namespace RalreTro.Tags
{
    public class MGC : VxTagInt
    {
        public MGC() : this(VxGlobal.StwMessageCode.noCode)
        { }

        public MGC(VxGlobal.StwMessageCode msgCode) : base((int)msgCode)
        { }
    }
}
