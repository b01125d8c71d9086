/*
 * Registers the backend API client and its configuration in the shared container. Creating an
 * instance first runs HydraBootstrapper's static constructor, so the container exists before
 * Bootstrap runs.
 */
using System;
using Backend.UserApi;
using Hydra.Sdk.Backend.IoC;
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Windows.IoC
{
    /// <summary>
    /// Bootstrapper for Backend-api services.
    /// </summary>
    public class HydraBackendBootstrapper : HydraBootstrapper
    {
        private readonly BackendServerConfiguration configuration;

	    /// <summary>
	    /// Create HydraBackendBootstrapper.
	    /// </summary>
	    /// <param name="configuration">Backend configuration</param>
	    public HydraBackendBootstrapper(BackendServerConfiguration configuration)
        {
            this.configuration = configuration;
        }

	    public void Bootstrap()
        {
            // Both registrations are lazy singletons, so the Uri is parsed only on first resolve.
            // Calling Bootstrap a second time throws on the duplicate keys.
            HydraIoc.Container.RegisterSingleton<IBackendService, BackendService>(() => new BackendService(new Uri(configuration.VpnServerUrl)));
            HydraIoc.Container.RegisterSingleton<IBackendConfigurationProvider>(() => configuration);
        }
    }
}
