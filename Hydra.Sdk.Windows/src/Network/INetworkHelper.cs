using System.Net.NetworkInformation;

namespace Hydra.Sdk.Windows.Network
{
    /// <summary>
    /// The network the machine currently uses.
    /// </summary>
    public interface INetworkHelper
    {
        /// <summary>
        /// Null when no network is up.
        /// </summary>
        NetworkInterface CurrentInterface { get; }
    }
}
