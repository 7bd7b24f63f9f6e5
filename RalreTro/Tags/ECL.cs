/*
 * Integer tag storing an ErrorClass as its int value, Message_General by default.
 */
namespace RalreTro.Tags
{
    public class ECL : VxTagInt
    {
        public ECL() : this(VxGlobal.ErrorClass.Message_General)
        { }

        public ECL(VxGlobal.ErrorClass errorClass) : base((int)errorClass)
        { }
    }
}
