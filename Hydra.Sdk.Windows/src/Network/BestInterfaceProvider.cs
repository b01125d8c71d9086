using System.Linq;
using System.Net.NetworkInformation;

namespace Hydra.Sdk.Windows.Network
{
    /// <summary>
    /// Finds the interface that carries the default route.
    /// </summary>
    internal static class BestInterfaceProvider
    {
        /// <summary>
        /// The id of the first interface that is up, is not loopback or a tunnel, and has a
        /// gateway; null when there is none.
        /// </summary>
        public static string GetBestInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .FirstOrDefault(x => x.GetIPProperties().GatewayAddresses.Any())?.Id;
        }
    }
}
