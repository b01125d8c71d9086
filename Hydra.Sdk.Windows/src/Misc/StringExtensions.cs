using System.IO;

namespace Hydra.Sdk.Windows.Misc
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Drops the characters a file name may not hold, e.g. "a/b" gives "ab".
        /// </summary>
        internal static string RemoveIllegalCharacters(this string value)
        {
            return string.Concat(value.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
