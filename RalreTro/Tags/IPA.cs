/*
 * String tag built from the ip argument, with MaxLen 16 passed to the base.
 */
namespace RalreTro.Tags
{
    public class IPA : VxTag
    {
        public const int MaxLen = 16;

        public IPA() 
        {}

        public IPA(string ip) : base(ip, MaxLen) 
        {}
    }
}
