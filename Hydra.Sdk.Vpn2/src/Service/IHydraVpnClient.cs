/*
 * Adds a connect overload to the general VPN client that takes Hydra config parameters.
 */
using System.Threading.Tasks;
using Hydra.Sdk.Vpn2.Config;

namespace Hydra.Sdk.Vpn2.Service
{
    public interface IHydraVpnClient : IVpnClient
    {
        Task<ConnectionInfo> Connect(HydraConfigParams parameters);
    }
}
