/*
 * Supplies NetworkInterface objects as one enumerable through a single method.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Networking
{
    public interface INetworkInterfaceCatalog
    {
        IEnumerable<NetworkInterface> GetAllNetworkInterfaces();
    }
}
