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
            { 1, typeof(Communication.Mid0001) },
            { 2, typeof(Communication.Mid0002) },
            { 3, typeof(Communication.Mid0003) },
            { 4, typeof(Communication.Mid0004) },
            { 5, typeof(Communication.Mid0005) },
            { 6, typeof(Communication.Mid0006) },
            { 10, typeof(ParameterSet.Mid0010) },
            { 11, typeof(ParameterSet.Mid0011) },
            { 12, typeof(ParameterSet.Mid0012) },
            { 13, typeof(ParameterSet.Mid0013) },
            { 18, typeof(ParameterSet.Mid0018) },
            { 30, typeof(Job.Mid0030) },
            { 31, typeof(Job.Mid0031) },
            { 32, typeof(Job.Mid0032) },
            { 33, typeof(Job.Mid0033) },
            { 34, typeof(Job.Mid0034) },
            { 35, typeof(Job.Mid0035) },
            { 36, typeof(Job.Mid0036) },
            { 37, typeof(Job.Mid0037) },
            { 38, typeof(Job.Mid0038) },
            { 127, typeof(Job.Advanced.Mid0127) },
            { 60, typeof(Tightening.Mid0060) },
            { 61, typeof(Tightening.Mid0061) },
            { 62, typeof(Tightening.Mid0062) },
            { 63, typeof(Tightening.Mid0063) },
            { 42, typeof(Tool.Mid0042) },
            { 43, typeof(Tool.Mid0043) },
            { 80, typeof(Time.Mid0080) },
            { 81, typeof(Time.Mid0081) },
            { 82, typeof(Time.Mid0082) },
            { 111, typeof(UserInterface.Mid0111) },
            { 150, typeof(MultipleIdentifiers.Mid0150) },
            { 240, typeof(PLCUserData.Mid0240) },
            { 270, typeof(ApplicationController.Mid0270) },
        };
    }
}
