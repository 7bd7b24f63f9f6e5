// Replaces: OpenProtocolInterpreter (NuGet package, not served here): the table of standard
// messages that UseAllMessages registers.
using System;
using System.Collections.Generic;

namespace OpenProtocolInterpreter
{
    /// <summary>
    /// MID number to class of every standard message this library implements.
    /// </summary>
    internal static class StandardMessages
    {
        internal static readonly Dictionary<int, Type> All = new Dictionary<int, Type>
        {
        };
    }
}
