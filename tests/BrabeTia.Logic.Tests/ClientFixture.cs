using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using BackendStandIn;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Vpn;
using BrabeTia.Logic.Vpn.Networks;
using FirebaseStandIn;
using Hydra.Sdk.Windows;
using Hydra.Sdk.Windows.IoC;
using Unity;
using VpnClientExample;
using Xunit;

namespace BrabeTia.Logic.Tests
{
    /// <summary>
    /// The app's logic wired once for the test process as the client example wires it, against
    /// the backend and sign-in stand-ins; the SDK starts the real service through the SCM
    /// stand-in. Only the network state is the test's own, since this machine's network does not
    /// change on request.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        public const string ServiceName = "VpnClientTestService";

        /// <summary>
        /// The port App.config gives the sign-in stand-in.
        /// </summary>
        private const int SignInPort = 47322;

        public ClientFixture()
        {
            // Mono's System.Web, which the backend client loads, replaces the configuration system
            // when first used; in the test runner's application domain (no entry assembly) the
            // replacement finds no config file. The first system is put back once it has run.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var clientConfigSystem = configSystem.GetValue(null);
            System.Web.HttpUtility.UrlEncode("?");
            configSystem.SetValue(null, clientConfigSystem);

            // User settings (tokens, last country) go to a folder of this run.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N")));

            Backend = new BackendServer();
            Backend.Start();
            SignIn = new SignInServer();
            SignIn.Start(SignInPort);

            Container = ClientBootstrapper.CreateContainer(ServiceName, "first", BackendAddress);
            Container.RegisterInstance<INetworkState>(Network);
            VpnServices = Container.Resolve<IVpnServicesProxy>();
        }

        public BackendServer Backend { get; }

        public SignInServer SignIn { get; }

        public string BackendAddress => $"http://127.0.0.1:{Backend.Port}/";

        public IUnityContainer Container { get; }

        public TestNetworkState Network { get; } = new TestNetworkState();

        public IVpnServicesProxy VpnServices { get; }

        /// <summary>
        /// Starts as the app does, from the configured carrier and no kept tokens, signs in
        /// anonymously and fetches the countries.
        /// </summary>
        public async Task SignInAnonymously()
        {
            HydraIoc.Container.Resolve<IHydraSdk>().UpdateCarrierId("first");
            Container.Resolve<ICarrierAccessTokensProvider>().CarrierAccessTokens = new ListDictionary();
            Assert.True(await VpnServices.LogOn());
            await VpnServices.FetchCountries();
        }

        public void Dispose()
        {
            SignIn.Stop();
            Backend.Stop();
        }
    }

    [CollectionDefinition("Client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// A network state the test reports.
    /// </summary>
    public sealed class TestNetworkState : INetworkState
    {
        public event EventHandler<EventArgs<bool>> NetworkChangedEvent;

        public bool Connected { get; private set; } = true;

        public void Report(bool connected)
        {
            Connected = connected;
            NetworkChangedEvent?.Invoke(this, new EventArgs<bool>(connected));
        }

        public void SaveTapInterface()
        {
        }

        public string GetDefaultNetworkName() => string.Empty;

        public void SaveCurrentInterfaceName()
        {
        }
    }
}
