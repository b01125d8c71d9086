using System.Net;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Common.Networking
{
    internal static class NetworkExtension
    {
        // Is "hard coded" because the network may not be reachable until the index is determined
        // 8.8.8.8 -> 00001000.00001000.00001000.00001000 (binary), just for information
        internal static IPAddress DefaultDnsAddress => new IPAddress(new byte[] { 8, 8, 8, 8 });

        /// <summary>
        /// The interface the routing table picks for the public DNS address counts as primary. On
        /// NetworkInformationException, the out value is Unknown and the result is false. Other
        /// exceptions propagate.
        /// </summary>
        internal static bool TryGetPrimaryNetworkInterfaceIndex(out NetworkInterfaceIndex networkInterfaceIndex)
        {
            try
            {
                networkInterfaceIndex = RoutingTable.GetBestInterfaceForAddress(DefaultDnsAddress);

                return true;
            }
            catch (NetworkInformationException)
            {
                networkInterfaceIndex = NetworkInterfaceIndex.Unknown;

                return false;
            }
        }
    }
}
