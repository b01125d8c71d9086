using System.Linq;
using System.Net.NetworkInformation;

namespace Hydra.Sdk.Windows.Network.Rules
{
    /// <summary>
    /// Matches interfaces of the given types, or any interface when no type is given.
    /// </summary>
    internal class NetworkTypeRule : IConnectionRule
    {
        private readonly bool enable;
        private readonly NetworkInterfaceType[] types;

        public NetworkTypeRule(bool enable, params NetworkInterfaceType[] types)
        {
            this.enable = enable;
            this.types = types;
        }

        public bool Matches(NetworkInterface networkInterface)
        {
            return networkInterface != null && (!types.Any() || types.Contains(networkInterface.NetworkInterfaceType));
        }

        public bool ShouldConnect(NetworkInterface networkInterface)
        {
            return enable;
        }
    }
}
