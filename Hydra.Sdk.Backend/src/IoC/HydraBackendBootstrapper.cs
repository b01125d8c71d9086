/*
 * Validates a backend configuration in the constructor. On Bootstrap it registers three things in
 * the shared HydraIoc container: the backend service type, the configuration itself, and a service
 * proxy built from the server address. Construction throws on a null or empty carrier id or server
 * address, so Bootstrap only runs once both are set.
 */
using System;
using System.Linq;
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Common.Provider;
using Hydra.Sdk.Backend.Proxy;
using Hydra.Sdk.Backend.Service;
using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.IoC
{
    public class HydraBackendBootstrapper : HydraBootstrapper
    {
        private readonly BackendServerConfiguration configuration;

        public HydraBackendBootstrapper(BackendServerConfiguration configuration)
        {
            this.configuration = configuration;
            // This runs after the field is assigned, so a bad configuration throws here, before
            // any registration happens.
            CheckConfiguration(configuration);
        }

        public void Bootstrap()
        {
            HydraIoc.Container.RegisterType<IPartnerBackendService, PartnerBackendService>();

            HydraIoc.Container.RegisterSingleton<IBackendConfigurationProvider>(() => configuration);
            HydraIoc.Container.RegisterSingleton(() => new PartnerBackendServiceProxy(configuration.VpnServerUrl));
        }

        private void CheckConfiguration(BackendServerConfiguration config)
        {
            config.CarrierId.ThrowIfNullOrEmpty(new ArgumentNullException());
            // Any() on a string is false for an empty string, so this rejects null or empty,
            // matching the carrier id check.
            config.VpnServerUrl.ThrowIf(() => config.VpnServerUrl == null || !config.VpnServerUrl.Any(), new ArgumentException());
        }
    }
}
