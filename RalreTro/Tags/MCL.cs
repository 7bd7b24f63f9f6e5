/*
 * Integer tag holding an ErrorClass as its int value, Message_General by default.
 */
namespace RalreTro.Tags
{
    public class MCL : VxTagInt
    {
        public MCL() : this(VxGlobal.ErrorClass.Message_General)
        { }

        public MCL(VxGlobal.ErrorClass msgClass) : base((int)msgClass)
        { }
    }
}
