// Replaces NullFX.CRC (Crc32.ComputeChecksum), which no package registry serves.
// Holds only what Security's Password calls; the CRC-32 itself is System.IO.Hashing's
// (reflected polynomial 0xEDB88320, init and final XOR 0xFFFFFFFF).
using System;

namespace NullFX.CRC
{
    /// <summary>
    /// CRC-32 checksum
    /// </summary>
    public static class Crc32
    {
        /// <summary>
        /// Computes the CRC-32 checksum of the given bytes
        /// </summary>
        /// <param name="bytes">Data</param>
        /// <returns>CRC-32 checksum</returns>
        public static uint ComputeChecksum(byte[] bytes)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(bytes);
        }
    }
}
