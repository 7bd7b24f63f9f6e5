/*
 * Plain tag with no members of its own beyond the VxTag base.
 */
namespace RalreTro.Tags
{
    public class GRS : VxTag
    { 

        public GRS()
        {}
    }
}
