/*
 * Interface that lists network adapters and the unicast IP addresses of adapters that count as
 * enabled.
 */
using System.Collections.Generic; 
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Wfp
{
    interface INetworkInterfaceCatalog
    {
        IEnumerable<NetworkInterface> GetAllNetworkInterfaces();
        IEnumerable<UnicastIPAddressInformation> GetAllEnabledInterfaceIpAddresses();
    }
}
