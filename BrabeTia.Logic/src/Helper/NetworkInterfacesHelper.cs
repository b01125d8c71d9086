using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace BrabeTia.Logic.Helper
{
    /// <summary>
    /// Finds the network interface that carries the default route.
    /// </summary>
    public static class NetworkInterfacesHelper
    {
        /// <summary>
        /// The first interface that is up and has a gateway, of whatever type (the VPN adapter while
        /// the tunnel carries the route); null when there is none. Callers check the type.
        /// </summary>
        public static NetworkInterface GetBestInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up &&
                networkInterface.GetIPProperties().GatewayAddresses.Any(gateway =>
                    !gateway.Address.Equals(IPAddress.Any) && !gateway.Address.Equals(IPAddress.IPv6Any)));
        }

        /// <summary>
        /// The interface the current network traffic goes through: the one carrying the default route.
        /// </summary>
        public static NetworkInterface GetCurrentNetworkInterface()
        {
            return GetBestInterface();
        }
    }
}
