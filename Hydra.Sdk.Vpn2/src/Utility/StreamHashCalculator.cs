/*
 * Hashes a stream with MD5 from its current position to its end. The 16 bytes are formatted as 32
 * lowercase hex digits, so bytes 0A-FF become "0aff".
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Hydra.Sdk.Vpn2.Utility
{
    internal static class StreamHashCalculator
    {
        internal static string Calculate(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                var hashVal = md5.ComputeHash(stream);

                return BitConverter.ToString(hashVal).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
