/*
 * Sets up the application's Unity container. It first runs the base setup, then registers each app
 * service interface against its implementation, mostly without arguments. It then starts the Hydra
 * SDK and copies the SDK instance into this container. The order matters because the SDK object
 * only exists in Hydra's own container after BootstrapHydra has run. The view models and the
 * module later receive these services through constructor injection.
 */
using System.Reflection;
using BrabeTia.Logic;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Configuration.BackEndConfiguration;
using BrabeTia.Logic.Helper;
using BrabeTia.Logic.Settings;
using BrabeTia.Logic.Vpn;
using BrabeTia.FirebaseAuthentication;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Helpers;
using BrabeTia.Logic.Vpn.Networks;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using BrabeTia.Update;
using BrabeTia.UI;
using BrabeTia.UI.Control.MainWindow;
using BrabeTia.UI.Helpers.Analytics;
using BrabeTia.UI.Styles;
using Microsoft.Practices.Unity;
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Windows;

namespace TouchVpn
{
    internal class TouchVpnBootstrapper : ApplicationBootstrapper
    {
        public TouchVpnBootstrapper(string serviceName, System.Type shellType, System.Type applicationModuleType) : base(serviceName, shellType, applicationModuleType, "UA-00000000-0")
        {
        }

        protected override void ConfigureContainer()
        {
            // The base container setup runs before any of the registrations below.
            base.ConfigureContainer();

            // The executing assembly is this application's assembly. It is handed to the analytics
            // sender's constructor.
            var assembly = Assembly.GetExecutingAssembly();

            // InjectionConstructor fixes which GoogleAnalytics constructor Unity calls and what it
            // passes: the assembly and the GoogleAnalyticsTid value. Unity does not pick these
            // itself.
            Container.RegisterType<IAnalyticsSender, GoogleAnalytics>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(assembly, GoogleAnalyticsTid));
            Container.RegisterType<IThemeManager, ThemeManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMainWindowProvider, DefaultMainWindowProvider>(new ContainerControlledLifetimeManager());

            // Each registration uses ContainerControlledLifetimeManager. Every interface therefore
            // resolves to one shared instance, created on the first resolve and kept for the
            // container's lifetime.
            Container.RegisterType<INetworkState, WindowsNetworkState>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVpnStateMediator, DefaultVpnStateMediator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ITrafficDataFormatter, DefaultTrafficDataFormatter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVpnTrafficMediator, DefaultVpnTrafficMediator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVpnCountriesStorage, DefaultVpnCountriesStorage>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVpnCountriesParser, DefaultVpnCountriesParser>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISupportedNetworks, SupportedNetworks>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAutoConnection, AutoConnection>(new ContainerControlledLifetimeManager());
            // Anything that resolves IVpnService gets the auto-reconnecting implementation. The
            // module and the home view model instead ask for IVpnServicesProxy, which is
            // registered next.
            Container.RegisterType<IVpnService, AutoReconnectVpnService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IVpnServicesProxy, VpnServicesProxy>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICarrierAccessTokensProvider, CarrierAccessTokensProvider>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUpdateService, UpdateService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IWifiHelper, WifiHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILastConnectedCountryProvider, LastConnectedCountryProvider>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAuthenticationService, AuthenticationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IErrorProvider, DefaultErrorProvider>(new ContainerControlledLifetimeManager());

            // This must run before the Resolve below, because IHydraSdk is taken from
            // HydraIoc.Container and not from this app's container.
            HydraBootstrapper.BootstrapHydra(ServiceName, BackEndConfig.CarrierId, DeviceInfo.DeviceId, BackEndConfig.Address);

            // App types that depend on IHydraSdk receive the same object that the Hydra container
            // resolved here.
            Container.RegisterInstance<IHydraSdk>(HydraIoc.Container.Resolve<IHydraSdk>());
        }
    }
}
