/*
 * Converts a DateTimeOffset to whole milliseconds since the Unix epoch in UTC, so
 * 1970-01-01T00:00:01Z yields 1000.
 */
using System;

namespace Hydra.Sdk.Windows.Reporting
{
    public static class Extensions
    {
        public static long GetTimestamp(this DateTimeOffset dateTimeOffset)
        {
            DateTime unixTimestampAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((dateTimeOffset.ToUniversalTime() - unixTimestampAt).TotalMilliseconds);
        }
    }
}
