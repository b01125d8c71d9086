using System.Linq;
using System.Net.NetworkInformation;

namespace Hydra.Sdk.Windows.Network
{
    /// <summary>
    /// Reads the current network from the best interface.
    /// </summary>
    internal class NetworkHelper : INetworkHelper
    {
        public NetworkInterface CurrentInterface
        {
            get
            {
                var id = BestInterfaceProvider.GetBestInterface();
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Id == id);
            }
        }
    }
}
