/*
 * Lists the machine's network interfaces through NetworkInterface.GetAllNetworkInterfaces.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Networking
{
    /// <summary>
    /// Provides a default implementation of network interface configurations.
    /// </summary>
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
                // A NetworkInformationException from the system query becomes an empty sequence,
                // so callers see no interfaces instead of an error; other exceptions still
                // propagate.
                return Enumerable.Empty<NetworkInterface>();
            }
        }
    }
}
