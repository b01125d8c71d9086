using System;
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.Common.Networking
{
    internal static class DnsCache
    {
        /// <summary>
        /// Flush DNS cached data
        /// "win_dns_client: Windows DNS Client (Dnscache service) cached data" counters
        /// can be used to check efficiency of DNS cache and it can be flushed with DnsFlushResolverCache
        /// </summary>
        internal static bool Clear()
        {
            // Any exception from the native call becomes false, so callers only need to check the
            // result.
            try
            {
                return UnsafeNativeMethods.DnsFlushResolverCache();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
