/*
 * Boolean tag, false when built without a value.
 */
namespace RalreTro.Tags
{
    public class CSA : VxTagBool
    {
        public CSA() : this(false)
        { }

        public CSA(bool active) : base(active)
        { }
    }
}
