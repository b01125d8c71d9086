/*
 * Formats byte counts with a unit, either as one string or as a separate value and unit, using the
 * invariant culture so the decimal separator is always a dot.
 */
using System.Globalization;
using BrabeTia.Logic.Model;

namespace BrabeTia.Logic.Vpn.Traffic
{
    public class DefaultTrafficDataFormatter : ITrafficDataFormatter
    {
        public string Format(long bytes)
        {
            // Terabytes use a decimal base of 10^12, while the smaller units use 1024. For
            // example, 1,500,000,000,000 bytes gives "1.500 Tb" and 1,073,741,824 bytes gives
            // "1.00 Gb".
            var terabytes = bytes / 1000000000000.0;
            if (terabytes >= 1)
                return string.Format(CultureInfo.InvariantCulture, "{0:0.000} Tb", terabytes);

            var gigabytes = bytes / 1024.0 / 1024 / 1024;
            if (gigabytes >= 1)
                return string.Format(CultureInfo.InvariantCulture, "{0:0.00} Gb", gigabytes);

            var megabytes = bytes / 1024.0 / 1024;
            // Megabytes and kilobytes are rounded to whole numbers, so 1,048,575 bytes, just under
            // 1 Mb, shows as "1024 Kb".
            if (megabytes >= 1)
                return string.Format(CultureInfo.InvariantCulture, "{0:0} Mb", megabytes);

            var kilobytes = bytes / 1024.0;
            // Zero falls through to this branch and gives "0 Kb".
            return string.Format(CultureInfo.InvariantCulture, "{0:0} Kb", kilobytes);
        }

        /// <summary>
        /// Uses the same thresholds and rounding as Format but returns the number and the unit
        /// separately.
        /// </summary>
        public TrafficViewModel FormatToPair(long bytes)
        {
            var terabytes = bytes / 1000000000000.0;
            if (terabytes >= 1)
                return new TrafficViewModel(string.Format(CultureInfo.InvariantCulture, "{0:0.000}", terabytes), "Tb");

            var gigabytes = bytes / 1024.0 / 1024 / 1024;
            if (gigabytes >= 1)
                return new TrafficViewModel(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", gigabytes), "Gb");

            var megabytes = bytes / 1024.0 / 1024;
            if (megabytes >= 1)
                return new TrafficViewModel(string.Format(CultureInfo.InvariantCulture, "{0:0}", megabytes), "Mb");

            var kilobytes = bytes / 1024.0;
            return new TrafficViewModel(string.Format(CultureInfo.InvariantCulture, "{0:0}", kilobytes), "Kb");
        }
    }
}
