/*
 * Holds a build timestamp as a compile-time string constant.
 */
namespace TalriZo
{
    class BuildDate
    {
        public BuildDate()
        {
        }

        public const string buildDate = "21.03.2024  8:53:48,86";
    }
}
