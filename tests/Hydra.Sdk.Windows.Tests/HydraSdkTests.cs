/*
 * Tests the SDK as HydraWindowsBootstrapper builds it, with one SdkFixture shared by the Sdk
 * collection. The fixture starts a BackendServer, hooks a TraceLog into HydraLogger, and
 * bootstraps with carrier first, the server's address, service name hydrasvc-test, reconnect on
 * wake-up and one client bypass domain. Tests resolve IHydraSdk from the static HydraIoc container
 * and set the carrier id and access token themselves before each call, since those settings
 * persist between tests. The start test reads the connect command the SDK sent from the trace log
 * and checks the engine configuration JSON inside it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using BackendStandIn;
using Hydra.Sdk.Backend.IoC;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Misc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hydra.Sdk.Windows.Tests
{
    /// <summary>
    /// The SDK bootstrapped once for the test process, as the app's HydraBootstrapper.BootstrapHydra
    /// does it, against the backend stand-in. No Windows service is installed here.
    /// </summary>
    public sealed class SdkFixture : IDisposable
    {
        public const string CarrierId = "first";

        public SdkFixture()
        {
            Backend = new BackendServer();
            Backend.Start();
            // Attached before bootstrapping so messages traced during bootstrap are kept as well.
            HydraLogger.AddHandler(Log);

            var backendConfiguration = new BackendServerConfiguration(CarrierId, $"http://127.0.0.1:{Backend.Port}/", Guid.NewGuid().ToString("N"));
            var windowsConfiguration = new HydraWindowsConfiguration("hydrasvc-test") { ReconnectOnWakeUp = true };
            // This domain is expected later among the dns-proxy rules of the built configuration.
            windowsConfiguration.AddClientBypassDomains(new[] { "intranet.example" });
            new HydraWindowsBootstrapper().Bootstrap(backendConfiguration, windowsConfiguration);
        }

        public BackendServer Backend { get; }

        public TraceLog Log { get; } = new TraceLog();

        public void Dispose()
        {
            Backend.Stop();
        }
    }

    /// <summary>
    /// Keeps what the SDK traces.
    /// </summary>
    public sealed class TraceLog : BaseLoggerListener
    {
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public override void Trace(string message) => Messages.Enqueue(message);

        /// <summary>
        /// Formats only when arguments are passed, so a message with literal braces and no
        /// arguments never reaches string.Format, which would throw on them.
        /// </summary>
        public override void Trace(string message, params object[] args) => Messages.Enqueue(args.Length == 0 ? message : string.Format(message, args));

        public override void Error(string message, params object[] args) => Trace(message, args);

        /// <summary>
        /// The exception is appended through its ToString, so its type and message end up in the
        /// kept line.
        /// </summary>
        public override void Error(string message, Exception exception) => Messages.Enqueue(message + " " + exception);
    }

    /// <summary>
    /// Binds the Sdk collection to one shared SdkFixture; xUnit runs the tests of one collection
    /// one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("Sdk")]
    public class SdkCollection : ICollectionFixture<SdkFixture>
    {
    }

    /// <summary>
    /// The app's SDK jobs, through IHydraSdk as the container builds it.
    /// </summary>
    [Collection("Sdk")]
    public class HydraSdkTests
    {
        private readonly SdkFixture fixture;
        private readonly IHydraSdk sdk;

        public HydraSdkTests(SdkFixture fixture)
        {
            this.fixture = fixture;
            sdk = HydraIoc.Container.Resolve<IHydraSdk>();
        }

        [Fact]
        public void BootstrapBuildsTheWholeGraph()
        {
            Assert.IsAssignableFrom<IHydraSdk>(sdk);
            Assert.False(sdk.IsConnected);
        }

        [Fact]
        public async Task AnonymousLoginGivesATokenUntilLogout()
        {
            sdk.UpdateCarrierId(SdkFixture.CarrierId);

            // Uses the carrier id set just before; the token is returned in the result.
            var login = await sdk.Login(AuthMethod.Anonymous());

            Assert.True(login.IsSuccess);
            Assert.False(string.IsNullOrEmpty(login.AccessToken));
            Assert.True(sdk.IsLoggedIn);

            await sdk.Logout();

            // Logout must clear the logged-in flag of the SDK.
            Assert.False(sdk.IsLoggedIn);
        }

        [Fact]
        public async Task CountriesAreThoseOfTheCarrierSet()
        {
            // LoginAs already switches to carrier second; the explicit update and token set only
            // repeat it before the countries call.
            var token = await LoginAs("second");
            sdk.UpdateCarrierId("second");
            sdk.SetVpnAccessToken(token);

            var countries = await sdk.GetCountries();

            Assert.True(countries.IsSuccess);
            // Carrier second has exactly one country, fr, served by one server.
            var country = Assert.Single(countries.VpnCountries);
            Assert.Equal("fr", country.Country);
            Assert.Equal(1, country.Servers);
        }

        /// <summary>
        /// Provide and remote config are fetched and the engine configuration is built from them;
        /// no service answers here, so the attempt ends with the service error and Disconnected,
        /// after which StopVpn has nothing to stop. A second start during the first is refused.
        /// </summary>
        [Fact]
        public async Task StartVpnBuildsTheConfigurationAndEndsWithTheServiceError()
        {
            sdk.UpdateCarrierId(SdkFixture.CarrierId);
            sdk.SetVpnAccessToken(await LoginAs(SdkFixture.CarrierId));
            var disconnected = new TaskCompletionSource<VpnDisconnectedEventArgs>();
            EventHandler<VpnDisconnectedEventArgs> handler = (sender, args) => disconnected.TrySetResult(args);
            sdk.Disconnected += handler;

            // Not awaited, so the second StartVpn begins while this attempt is still in progress
            // and must be refused.
            var starting = sdk.StartVpn("us", false);
            var second = await sdk.StartVpn("us", false);
            var info = await starting;
            // StopVpn runs after the attempt has already ended, when the tunnel is down and there
            // is nothing left to stop.
            await sdk.StopVpn();
            sdk.Disconnected -= handler;

            Assert.Equal(ServiceError.ServiceTcpClientNotConnected, info.ServiceError);
            Assert.Equal(ServiceError.PreviousConnectionNotFinished, second.ServiceError);
            Assert.True(disconnected.Task.IsCompleted);
            Assert.False(sdk.IsConnected);

            // Each command line in the trace is the prefix plus JSON, with trailing # characters
            // trimmed before parsing; the last connect command is the one this attempt sent.
            var connect = fixture.Log.Messages
                .Where(x => x.StartsWith("Sending command to service: "))
                .Select(x => JObject.Parse(x.Substring("Sending command to service: ".Length).TrimEnd('#')))
                .Last(x => (string)x["command"] == "connect");
            // The config field is itself a JSON string and is parsed a second time.
            var config = JObject.Parse((string)connect["config"]);
            // The hash must be 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", (string)config["modules"]["tranceport"]["hash"]);
            // Two IPs for the first server, both loopback because the backend runs on this
            // machine.
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.1" }, config["routes"]["default"]["sections"][0]["servers"][0]["ips"].Select(x => (string)x));
            Assert.Contains(config["modules"]["viper"]["dns-proxy"]["proxy-rules"], rule => (string)rule["FQDN"] == "intranet.example");
        }

        [Fact]
        public async Task RejectedTokenOnProvideIsTokenRejected()
        {
            sdk.UpdateCarrierId(SdkFixture.CarrierId);
            // The backend rejects this token on provide, which StartVpn reports as TokenRejected.
            sdk.SetVpnAccessToken("not-a-token");

            var info = await sdk.StartVpn("us", false);

            Assert.Equal(ServiceError.TokenRejected, info.ServiceError);
        }

        /// <summary>
        /// Login drops the earlier provide, so the failed one is what the attempt reports.
        /// </summary>
        [Fact]
        public async Task FailedProvideAfterLoginIsAnApiRequestFailure()
        {
            sdk.SetVpnAccessToken(await LoginAs(SdkFixture.CarrierId));

            // The country xx makes provide fail after a fresh login.
            var info = await sdk.StartVpn("xx", false);

            Assert.Equal(ServiceError.ApiRequestFailure, info.ServiceError);
        }

        private async Task<string> LoginAs(string carrierId)
        {
            // Also leaves the SDK on this carrier, which later calls rely on.
            sdk.UpdateCarrierId(carrierId);
            var login = await sdk.Login(AuthMethod.Anonymous());
            Assert.True(login.IsSuccess);
            return login.AccessToken;
        }
    }

    public class HydraIocContainerTests
    {
        [Fact]
        public void RegisterWithoutSingletonGivesANewInstanceOnEveryResolve()
        {
            // A new container, so nothing registered by bootstrap affects these resolves.
            var container = new HydraIocContainer();
            container.Register<TraceLog>();
            container.Register<ConcurrentQueue<string>>(() => new ConcurrentQueue<string>());

            // Both the type registration and the factory registration must give a different
            // instance on each Resolve.
            Assert.NotSame(container.Resolve<TraceLog>(), container.Resolve<TraceLog>());
            Assert.NotSame(container.Resolve<ConcurrentQueue<string>>(), container.Resolve<ConcurrentQueue<string>>());
        }
    }
}
