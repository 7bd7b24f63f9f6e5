/*
 * Container tag that VxTelegram uses as the parent of a telegram's tags.
 */
namespace RalreTro.Tags
{
    public class MSL_MSG : VxTag
    {
        public MSL_MSG()
        { }
    }
}
