/*
 * Three-letter vendor code tag that sets AutoNotifyMain and can resolve its code to a full name.
 */
using System;
using System.Collections.Generic;

namespace RalreTro.Tags
{
    public class VEN : VxTag
    {
        public const int MaxLen = 3;

        /// <summary>
        /// Keys are upper case, and FullName upper-cases StringValue before the lookup.
        /// </summary>
        readonly Dictionary<string, string> vendors = new Dictionary<string, string>
        {
            { "ACT", "Atlas Copco Tools" },
            { "AMT", "Alfing Montagetechnik" },
            { "BOS", "Rexroth" },
            { "CPT", "Apex, Cleco Production Tools" },
            { "DES", "Desoutter" },
            { "GWK", "GWK Gerlach" },
            { "ING", "Ingersoll Rand" },
            { "SAT", "Stanley" },
            { "SCS", "SCS Concept" },
            { "STW", "Obbetix" }
        };

        /// <summary>
        /// Unknown codes return StringValue unchanged, so "xyz" yields "xyz", while a known code
        /// written in lower case still resolves.
        /// </summary>
        public string FullName { get { return vendors.GetValueOrDefault(StringValue.ToUpper(), StringValue); } }

        /// <summary>
        /// The default code comes from Constants and goes through the same MaxLen and
        /// AutoNotifyMain path.
        /// </summary>
        public VEN() : this(Constants.vendorCodeObbetix) 
        { }

        public VEN(string ven) : base(ven, MaxLen)
        { AutoNotifyMain = true; }
    }
}
