using System;
using MyDebug;

namespace TalriZo
{
    /// <summary>
    /// Callers may omit serNum, which then defaults to 0.
    /// </summary>
    public interface IStwCommand
    {
        /// <summary>
        /// executes a command
        /// </summary>
        /// <param name="serNum">the unit's serial number to operate on</param>
        /// <returns>true if command was sent, else false</returns>
        bool ExecuteCommand(Int32 serNum=0);
    }
}
