using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Hydra.Sdk.Windows.Reporting.SystemInfo
{
    /// <summary>
    /// Represents OS info agregator
    /// </summary>
    public static class SystemInfoAggregator
    {
        /// <summary>
        /// Path for OS properties
        /// </summary>
        private const string OsPropertiesPath = "Win32_OperatingSystem";

        /// <summary>
        /// Path for HD properties
        /// </summary>
        private const string HdPropertiesPath = "Win32_PhysicalMedia";

        /// <summary>
        /// User device manufacturer
        /// </summary>
        public static string DeviceManufacturer { get; set; }

        /// <summary>
        /// User OS
        /// </summary>
        public static string DeviceOs { get; set; }

        /// <summary>
        /// User POS language
        /// </summary>
        public static string DeviceLanguage { get; set; }

        /// <summary>
        /// User OS version
        /// </summary>
        public static string OsVersion { get; set; }

        /// <summary>
        /// A device identifier
        /// </summary>
        public static string Hash { get; set; }

        /// <summary>
        /// Application build hash
        /// </summary>
        public static string AppBuildHash { get; set; }

        /// <summary>
        /// Get network hash (MD5 of SSID of current network)
        /// </summary>
        public static string GetNetworkHash(string ssid)
        {
            using (var md5Hash = MD5.Create())
            {
                // A null SSID hashes like an empty one, so every null-SSID network shares one
                // hash. The result is 32 uppercase hex characters.
                return GetStringHash(md5Hash, Encoding.UTF8.GetBytes(ssid ?? string.Empty)).ToUpperInvariant();
            }
        }

        /// <summary>
        /// Runs once per process on first use of any member, so WMI queries happen then and a
        /// failure in them surfaces as a TypeInitializationException.
        /// </summary>
        static SystemInfoAggregator()
        {
            // OS info is gathered before the device hash; the two steps touch disjoint properties,
            // so the order is not load-bearing.
            GetOsInfo();
            GetHash();
        }

        #region Private Methods
        /// <summary>
        /// Retrieves OS info
        /// </summary>
        private static void GetOsInfo()
        {
            var os = Environment.OSVersion;
            DeviceOs = GetSystemProperty(OsPropertiesPath, "Caption");
            OsVersion = $"{os.Version.Major}.{os.Version.Minor}.{os.Version.Build}";
            DeviceManufacturer = GetSystemProperty(OsPropertiesPath, "Manufacturer");
            DeviceLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Gets a hash
        /// </summary>
        private static void GetHash()
        {
            var serialNumber = GetSystemProperty(HdPropertiesPath, "SerialNumber");
            var machineName = Environment.MachineName;
            var sb = new StringBuilder()
                .Append(serialNumber)
                .Append(machineName)
                .Append(GetOfflineInstallId());
            using (var md5Hash = MD5.Create())
            {
                // The "I" prefix plus the 32-character digest gives a 33-character identifier. Any
                // change to the serial, machine name or install id yields a different device hash.
                Hash = $"I{GetStringHash(md5Hash, Encoding.UTF8.GetBytes(sb.ToString()))}".ToUpperInvariant();
                // The same MD5 instance is reused; ComputeHash starts a fresh digest each call, so
                // the first hash does not leak into this one.
                AppBuildHash = GetStringHash(md5Hash, Encoding.UTF8.GetBytes(typeof(SystemInfoAggregator).Assembly.CodeBase))
                    .ToUpperInvariant();
            }
        }

        /// <summary>
        /// Returns string MD5  of a value
        /// </summary>
        private static string GetStringHash(MD5 alg, byte[] value)
        {
            var data = alg.ComputeHash(value);
            var builder = new StringBuilder();
            foreach (var t in data)
            {
                // Two lowercase hex digits per byte with invariant culture keeps the output stable
                // across locales; callers uppercase it.
                builder.Append(t.ToString("x2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gets a property value from system
        /// </summary>
        /// <param name="searchPath">A System path</param>
        /// <param name="propertyName">A property name</param>
        private static string GetSystemProperty(string searchPath, string propertyName)
        {
            using (var searcher = new ManagementClass(searchPath))
            {
                try
                {
                    // Only the first instance is read, so on machines with several disks only one
                    // serial contributes. A null property value also yields "Unknown".
                    return searcher.GetInstances().Cast<ManagementObject>()
                               .Select(x => x.GetPropertyValue(propertyName))
                               .FirstOrDefault()?.ToString() ?? "Unknown";
                }
                catch (ManagementException)
                {
                    return "Unknown";
                }
            }
        }

        /// <summary>
        /// Gets offline install Id for current software
        /// </summary>
        private static string GetOfflineInstallId()
        {
            var scope = new ManagementScope("\\\\.\\ROOT\\cimv2");
            // Connect and the query are outside any try block, so a WMI failure here propagates up
            // through the static constructor.
            scope.Connect();
            var query = new ObjectQuery("SELECT OfflineInstallationId FROM SoftwareLicensingProduct");
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                // Returns the first product with a non-null id; enumeration order decides which
                // one when several exist.
                foreach (var o in searcher.Get())
                {
                    var queryObj = (ManagementObject)o;
                    if (queryObj["OfflineInstallationId"] != null)
                    {
                        return queryObj["OfflineInstallationId"].ToString();
                    }
                }
            }
            return "Unknown";
        }
        #endregion
    }
}
