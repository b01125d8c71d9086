/*
 * Hashes a stream with MD5 from its current position to the end. The result is 32 lowercase hex
 * characters, for example bytes rendered "0A-1B" become "0a1b".
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Hydra.Sdk.Windows.Misc
{
    internal static class StreamHashCalculator
    {
        internal static string Calculate(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
