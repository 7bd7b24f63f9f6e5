/*
 * Holds the library's version numbers and fixed limits. The version strings are built from the
 * numeric parts once, when the type is first used.
 */
using System;

namespace RalreTro
    {
    public static class Constants
        {
        public const int version = 1;
        public const int revision = 0;
        public const int subrevision = 0;
        public const int xmlVersion = 2;
        public const int xmlRevision = 1;
        public const int indentSize = 2;
        /// <summary>
        /// Message IDs above this wrap back to 1, so usable IDs run from 1 to 9999.
        /// </summary>
        public const int maxMidCount = 9999;

        public static readonly string versionString = $"{version}.{revision}.{subrevision}";
        public static readonly string xmlVersionString = $"{xmlVersion}.{xmlRevision}";
        public static readonly byte xmlVersionByte = 0x15; 

        public static readonly string newLine = Environment.NewLine;
        public static readonly string vendorCodeObbetix = "STW";
        }
    }
