namespace GuideMaster
{
    /// <summary>
    /// To double click a message in the debug view and jump to the corresponding line
    /// in the source code, the current date and time are written to BuildDate.cs
    /// by T4TextTemplating.
    /// </summary>
    public class BuildDate
    {
        /// <summary>
        /// The template rewrites this value on every build, so hand edits are lost.
        /// </summary>
        public const string buildDate = "21.03.2024 08:54:09";
    }
}
