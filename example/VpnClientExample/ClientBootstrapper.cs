/*
 * Builds the dependency container that a host needs before it resolves any service. It registers
 * fifteen interface-to-class mappings, each with its own ContainerControlledLifetimeManager, then
 * calls the Hydra bootstrap with the caller's values. Only after that call does it take the
 * IHydraSdk object from HydraIoc.Container and register it into the new container. The container
 * comes back with nothing resolved yet, so the mapped classes are built on first request.
 */
using BrabeTia.FirebaseAuthentication;
using BrabeTia.Logic.Helper;
using BrabeTia.Logic.Settings;
using BrabeTia.Logic.Vpn;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Helpers;
using BrabeTia.Logic.Vpn.Networks;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using Hydra.Sdk.Windows;
using Hydra.Sdk.Windows.IoC;
using Unity;
using Unity.Lifetime;

namespace VpnClientExample
{
    /// <summary>
    /// Registers the app's non-UI services as the app's bootstrapper does: container-wide
    /// singletons, and the Hydra SDK instance shared into the container.
    /// </summary>
    public static class ClientBootstrapper
    {
        public static IUnityContainer CreateContainer(string serviceName, string carrierId, string backendAddress)
        {
            var container = new UnityContainer();

            // ContainerControlledLifetimeManager makes each mapping a singleton within this
            // container. Every Resolve of the interface returns the same object, which is created
            // on the first request, so the other services that depend on it share that object.
            container.RegisterType<INetworkState, WindowsNetworkState>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnStateMediator, DefaultVpnStateMediator>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITrafficDataFormatter, DefaultTrafficDataFormatter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnTrafficMediator, DefaultVpnTrafficMediator>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnCountriesStorage, DefaultVpnCountriesStorage>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnCountriesParser, DefaultVpnCountriesParser>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISupportedNetworks, SupportedNetworks>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAutoConnection, AutoConnection>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnService, AutoReconnectVpnService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVpnServicesProxy, VpnServicesProxy>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICarrierAccessTokensProvider, CarrierAccessTokensProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWifiHelper, WifiHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILastConnectedCountryProvider, LastConnectedCountryProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAuthenticationService, AuthenticationService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IErrorProvider, DefaultErrorProvider>(new ContainerControlledLifetimeManager());

            // Passes DeviceInfo.DeviceId along with the caller's service name, carrier id and
            // backend address. The SDK resolve below comes after this call.
            BrabeTia.Logic.HydraBootstrapper.BootstrapHydra(serviceName, carrierId, DeviceInfo.DeviceId, backendAddress);

            // RegisterInstance places the object already built by the SDK's own container into
            // this one. Any service here that asks for IHydraSdk then gets that same object
            // instead of one that Unity would build.
            container.RegisterInstance<IHydraSdk>(HydraIoc.Container.Resolve<IHydraSdk>());
            return container;
        }
    }
}
