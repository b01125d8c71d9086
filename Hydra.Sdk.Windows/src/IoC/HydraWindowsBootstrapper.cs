/*
 * Fills the shared container with the Windows SDK services, after the backend registrations. No
 * service is created here: each registration only stores a factory, and objects are built on first
 * Resolve. Because of this, the order of the calls does not need to follow the dependencies
 * between services.
 */
using Hydra.Sdk.Backend.IoC;
using Hydra.Sdk.Windows.Config;
using Hydra.Sdk.Windows.Misc;
using Hydra.Sdk.Windows.Network;
using Hydra.Sdk.Windows.Network.Rules;
using Hydra.Sdk.Windows.Provider;
using Hydra.Sdk.Windows.Reporting;
using Hydra.Sdk.Windows.Services;
using Hydra.Sdk.Windows.Vpn;
using Hydra.Sdk.Windows.Vpn.VpnStateMediator;

namespace Hydra.Sdk.Windows.IoC
{
    /// <summary>
    /// Bootstrapper for Windows SDK.
    /// </summary>
    public class HydraWindowsBootstrapper : HydraBootstrapper
    {
	    /// <summary>
	    /// Register all services and providers for Windows SDK.
	    /// <see cref="IHydraSdk"/>
	    /// </summary>
	    /// <param name="backendConfiguration">Configuration for backend-api service.</param>
	    /// <param name="hydraConfiguration">Windows SDK configuration. (rules and exclusions)</param>
	    public virtual void Bootstrap(BackendServerConfiguration backendConfiguration, HydraWindowsConfiguration hydraConfiguration)
        {
            // Running Bootstrap a second time throws, because the container rejects a type that is
            // registered twice.
            var backendBootstrapper = new HydraBackendBootstrapper(backendConfiguration);
            backendBootstrapper.Bootstrap();

            HydraIoc.Container.RegisterSingleton<HydraConfigurationProvider>(() => new HydraConfigurationProvider(hydraConfiguration));
            // Types registered without a factory are built through their single public
            // constructor, with each parameter resolved from the container in turn. A type with
            // more than one public constructor fails when it is resolved.
            HydraIoc.Container.RegisterSingleton<VpnServicePortProvider>();
            HydraIoc.Container.RegisterSingleton<VpnMediator>();
            HydraIoc.Container.RegisterSingleton<VpnServiceTcpClient>();
            HydraIoc.Container.RegisterSingleton<VpnWindowsServiceHandler>();
            HydraIoc.Container.RegisterSingleton<VpnConnectionService>();
            HydraIoc.Container.RegisterSingleton<HydraConfig>();
            HydraIoc.Container.RegisterSingleton<ResourceExtractor>();
            HydraIoc.Container.RegisterSingleton<IConnectionRulesStorage, RulesStorage>();
            HydraIoc.Container.RegisterSingleton<IConnectionRuleFactory, ConnectionRulesFactory>();
            HydraIoc.Container.RegisterSingleton<INetworkHelper, NetworkHelper>();
            HydraIoc.Container.RegisterSingleton<INetworkService, NetworkService>();
            HydraIoc.Container.RegisterSingleton<IReportFileManager, ReportFileManager>();
            HydraIoc.Container.RegisterSingleton<IReportSender, ReportSender>();
            // ConfigFileManager resolves ResourceExtractor inside its constructor, which works
            // because that type is registered above.
            HydraIoc.Container.RegisterSingleton<IConfigFileManager, ConfigFileManager>();
            HydraIoc.Container.RegisterSingleton<IFireshieldService, FireshieldService>();

            RegisterReconnectService(hydraConfiguration);

            HydraIoc.Container.RegisterSingleton<IHydraSdk, HydraSdk>();
        }

        private static void RegisterReconnectService(HydraWindowsConfiguration hydraConfiguration)
        {
            // A factory is used here because the connection rules come from the configuration
            // object rather than from the container. The four services are resolved when
            // IReconnectService is first resolved, not at this point.
            HydraIoc.Container.RegisterSingleton<IReconnectService, ReconnectService>(() => new ReconnectService(
                hydraConfiguration.ConnectionRules,
                HydraIoc.Container.Resolve<INetworkService>(),
                HydraIoc.Container.Resolve<INetworkHelper>(),
                HydraIoc.Container.Resolve<IConnectionRulesStorage>(),
                HydraIoc.Container.Resolve<IConnectionRuleFactory>()));
        }
    }
}
