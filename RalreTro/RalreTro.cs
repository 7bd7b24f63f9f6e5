/*
 * Declares a callback type that receives a single VxTag.
 */
using RalreTro.Tags;

namespace RalreTro
{
    public delegate void DelegateVxTag(VxTag tag);

}
