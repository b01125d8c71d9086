/*
 * Builds the process-wide dependency container that the running service draws on. Bootstrap
 * creates the container and maps each firewall, packet-filter, networking, launcher and VPN client
 * interface to its implementation. Main calls it before handing the service to the service control
 * manager. Other code, such as ProcessObserver resolving INetFilterSdkService, then takes
 * instances from HydraIoc.Container.
 */
using WindowsService.Foundation.Firewall.Events;
using WindowsService.Foundation.Firewall.Modules;
using WindowsService.Foundation.Firewall.NetFilter;
using WindowsService.Foundation.Firewall.Rules;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Networking;
using WindowsService.Foundation.Vpn.Hydra;
using Hydra.Sdk.Windows.IoC;
using WindowsService.Foundation.ExtProc.Hydra;
using WindowsService.Foundation.Sdk;

namespace WindowsService
{
    /// <summary>
    /// Registers the firewall, engine and VPN client components as singletons in the shared
    /// container, so each interface resolves to one instance for the life of the process.
    /// </summary>
    internal class HydraServiceBootstrapper : HydraBootstrapper
    {
        /// <summary>
        /// Must run before anything resolves from HydraIoc.Container; Main calls it only on the
        /// no-argument path, so install and uninstall runs never build the container.
        /// </summary>
        internal static void Bootstrap()
        {
            // Assigned first because every registration below goes into this container; the
            // container can be set once, so calling Bootstrap again throws.
            HydraIoc.Container = new HydraIocContainer();

            HydraIoc.Container.RegisterSingleton<IFilteringRuleConsumer, NetFilterSdkFilteringRuleConsumer>();

            HydraIoc.Container.RegisterSingleton<IFirewall, Foundation.Firewall.Firewall>();

            HydraIoc.Container.RegisterSingleton<INetFilterSdkService, NetFilterSdkService>();
            HydraIoc.Container.RegisterSingleton<INetFilterLoader, NetFilterLoader>();
            HydraIoc.Container.RegisterSingleton<IFilteringThreadEventsInternal, FilteringThreadEventsMediator>();
            HydraIoc.Container.RegisterSingleton<ITcpEventsInternal, TcpEventsMediator>();
            HydraIoc.Container.RegisterSingleton<IUdpEventsInternal, UdpEventsMediator>();
            HydraIoc.Container.RegisterSingleton<IIPEventsInternal, IPEventsMediator>();
            HydraIoc.Container.RegisterSingleton<INetFilterSdkParameters, NetFilterSdkParameters>();
            // The converters are closed over the native rule types NF_RULE_EX and NF_BINDING_RULE,
            // so callers resolve them through those generic interfaces.
            HydraIoc.Container.RegisterSingleton<IFilteringRuleConverter<NF_RULE_EX>, NetFilterSdkFilteringRuleConverter>();
            HydraIoc.Container.RegisterSingleton<IBindingRuleConsumer, NetFilterSdkBindingRuleConsumer>();
            HydraIoc.Container.RegisterSingleton<IBindingRuleConverter<NF_BINDING_RULE>, NetFilterSdkBindingRuleConverter>();

            HydraIoc.Container.RegisterSingleton<IFirewallModuleContextInternal, DefaultFirewallModuleContext>();
            HydraIoc.Container.RegisterSingleton<IFilteringRuleBuilderFactory, DefaultRuleBuilderFactory>();
            HydraIoc.Container.RegisterSingleton<IFilteringRuleBuilder, Foundation.Firewall.Rules.FilteringRuleBuilder>();
            // DefaultRuleBuilderFactory also backs IBindingRuleBuilderFactory, so one class serves
            // both the filtering and the binding builder factory interfaces.
            HydraIoc.Container.RegisterSingleton<IBindingRuleBuilderFactory, DefaultRuleBuilderFactory>();
            HydraIoc.Container.RegisterSingleton<INetworkInterfaceCatalog, NetworkInterfaceCatalog>();
            HydraIoc.Container.RegisterSingleton<IHydraConsumeFirewallRules, HydraFirewallModule>();
            HydraIoc.Container.RegisterSingleton<IHydraLauncher, DefaultHydraLauncher>();
            // Registered by its own class rather than an interface, so consumers must ask for
            // HydraExecutablePathProvider itself; VpnClient at the end is registered the same way.
            HydraIoc.Container.RegisterSingleton<HydraExecutablePathProvider>();
            HydraIoc.Container.RegisterSingleton<IExtProcConfiguration, ExtProcConfiguration>();

            HydraIoc.Container.RegisterSingleton<IPathCatalog, PathCatalog>();

            HydraIoc.Container.RegisterSingleton<IKillSwitchFirewallModule, KillSwitchFirewallModule>();

            HydraIoc.Container.RegisterSingleton<VpnClient>();
        }
    }
}
