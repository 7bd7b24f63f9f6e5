/*
 * Integer tag storing a StwErrorCode as its int value, noCode by default.
 */
namespace RalreTro.Tags
{
    public class ERC : VxTagInt
    {
        public ERC() : this(VxGlobal.StwErrorCode.noCode)
        { }

        public ERC(VxGlobal.StwErrorCode errorCode) : base((int)errorCode)
        { }
    }
}
