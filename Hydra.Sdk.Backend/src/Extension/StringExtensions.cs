/*
 * Small helpers for pulling values out of response text and for comparing or lower-casing strings.
 */
using System;

namespace Hydra.Sdk.Backend.Extension
{
    internal static class StringExtensions
    {
        internal static string TryFetchOAuthCode(this string responseData)
        {
            if (string.IsNullOrEmpty(responseData))
                return null;
            const string start = "code=";
            var index = responseData.IndexOf(start, StringComparison.Ordinal);
            // For "a=1&code=xy&s=2" the code is "xy"; with no '&' after it, the rest of the string
            // is returned.
            if (index < 0)
                return null;
            // The code runs from the first "code=" up to the next '&', which starts the following
            // parameter.
            return responseData.Substring(index + start.Length)
                .Split('&')[0];
        }

        internal static bool Contains(this string stringData, string containedString, StringComparison comparisonType)
        {
            // A null stringData throws; an empty containedString is found at index 0, so it always
            // counts as contained.
            return stringData.IndexOf(
                containedString,
                comparisonType) >= 0;
        }

        internal static string ToLowerString(this object item)
        {
            // ToLower uses the current culture, so results can differ between locales.
            return item.ToString().ToLower();
        }
    }
}
