/*
 * Derives a language, a country and a GMT offset string once, at construction, from the installed
 * UI culture and the local time zone.
 */
using System;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Misc
{
    class SystemInfo
    {
        internal string Language { get; }
        internal string Country { get; }
        internal string Timezone { get; }

        internal SystemInfo()
        {
            string[] cutData = CultureInfo.InstalledUICulture.Name.Split('-');
            Language = cutData[0];
            // For "en-US" this gives "en" and "us". A culture name with no dash gives the same
            // part for both.
            Country = cutData.Last().ToLower();
            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            string eastWest = utcOffset.ToString();
            // TimeSpan text ends in ":ss", so dropping three characters leaves hours and minutes.
            // For example, 03:00:00 becomes GMT+03:00 and -05:00:00 becomes GMT-05:00.
            eastWest = eastWest.Substring(0, eastWest.Length - 3);
            Timezone = eastWest.StartsWith("-") ? "GMT" + eastWest : "GMT+" + eastWest;
        }
    }
}
