using System.Net.NetworkInformation;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Networking.DomainName
{
    /// <summary>
    /// Provides a DNS cache service implementation.
    /// </summary>
    internal sealed class DnsCacheService : IDnsCacheService
    {
        /// <summary>
        /// Any exception from clearing the cache propagates to the caller.
        /// </summary>
        public void ClearCache()
        {
            DnsCache.Clear();
        }
    }
}
