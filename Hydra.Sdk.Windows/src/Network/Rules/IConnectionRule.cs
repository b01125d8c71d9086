using System.Net.NetworkInformation;

namespace Hydra.Sdk.Windows.Network.Rules
{
    /// <summary>
    /// Decides for the networks it matches whether the VPN should be connected there.
    /// </summary>
    public interface IConnectionRule
    {
        bool Matches(NetworkInterface networkInterface);

        bool ShouldConnect(NetworkInterface networkInterface);
    }
}
