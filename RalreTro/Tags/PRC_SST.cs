/*
 * Container tag that VxTelegram uses as the parent for the PRC_SST container type.
 */
namespace RalreTro.Tags
{
    public class PRC_SST : VxTag
    {
        public PRC_SST()
        { }
    }
}
