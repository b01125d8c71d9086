/*
 * Lists the machine's network interfaces and the unicast addresses of interfaces whose operational
 * status is Up. If listing the interfaces throws NetworkInformationException, the result is an
 * empty sequence, so callers see no interfaces and no addresses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Wfp
{
    internal sealed class NetworkInterfaceCatalog : INetworkInterfaceCatalog
    {
        public IEnumerable<NetworkInterface> GetAllNetworkInterfaces()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                return Enumerable.Empty<NetworkInterface>();
            }
        }

        public IEnumerable<UnicastIPAddressInformation> GetAllEnabledInterfaceIpAddresses()
        {
            // Interfaces with any status other than Up add no addresses. The filter and projection
            // are deferred, so GetIPProperties runs only when the result is enumerated.
            return this.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                .SelectMany(networkInterface => networkInterface
                    .GetIPProperties()
                    .UnicastAddresses);
        }
    }
}
