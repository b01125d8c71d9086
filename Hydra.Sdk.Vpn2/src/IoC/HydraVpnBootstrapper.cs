/*
 * Registers HydraExecutor, HydraConfig and HydraServer through RegisterSingleton, and VpnClient
 * under both IVpnClient and IHydraVpnClient. VpnClient's constructor resolves the three types
 * registered here, so Bootstrap must run before any client is resolved.
 */
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Vpn2.Config;
using Hydra.Sdk.Vpn2.HydraExecutable;
using Hydra.Sdk.Vpn2.Server;
using Hydra.Sdk.Vpn2.Service;

namespace Hydra.Sdk.Vpn2.IoC
{
    public class HydraVpnBootstrapper : HydraBootstrapper
    {
        public void Bootstrap(string exitEventName = null)
        {
            HydraIoc.Container.RegisterSingleton(() => new HydraExecutor());
            HydraIoc.Container.RegisterType<IVpnClient, VpnClient>();
            HydraIoc.Container.RegisterType<IHydraVpnClient, VpnClient>();

            HydraIoc.Container.RegisterSingleton(() => new HydraConfig());
            HydraIoc.Container.RegisterSingleton(() => new HydraServer());
        }
    }
}
