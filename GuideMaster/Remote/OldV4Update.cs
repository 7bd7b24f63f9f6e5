/*
 * Declares a class with only an empty parameterless constructor and no state.
 */
using Renci.SshNet;

namespace GuideMaster.Remote
{
    public class OldV4Update
    {
        public OldV4Update()
        {
        }
    }
}
