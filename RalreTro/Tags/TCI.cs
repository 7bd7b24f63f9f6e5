/*
 * String tag with a fixed default text, limited by MaxLen 16.
 */
namespace RalreTro.Tags
{
    public class TCI : VxTag
    {
        public const int MaxLen = 16;

        public TCI() : this("EC-Schrauber")
        { }

        public TCI(string info) : base(info, MaxLen)
        { }
    }
}
