/*
 * Drives the client logic through the IVpnServicesProxy of the ClientFixture that every test in
 * the Client collection shares, together with its Unity container and network reporter. Each test
 * signs in through the fixture, attaches handlers to proxy or AutoConnection events, makes one
 * call, and then checks the recorded states, errors, or values resolved from the container.
 * Connection states go into queues through handlers that are never detached, so tests compare only
 * the first entries with Take. Waits for events go through WithTimeout, so an event that never
 * comes fails the test with TimeoutException instead of hanging.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using Backend.UserApi;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using BackendStandIn;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Exception;
using BrabeTia.Logic.Vpn;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Helpers;
using BrabeTia.Logic.Vpn.Networks;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Windows;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Misc;
using Unity;
using Xunit;
using ServiceError = Hydra.Sdk.Windows.Enum.ServiceError;

namespace BrabeTia.Logic.Tests
{
    /// <summary>
    /// The app's jobs through IVpnServicesProxy. The engine cannot run on this machine, so every
    /// connect reaches the service and ends there.
    /// </summary>
    [Collection("Client")]
    public class ClientTests
    {
        /// <summary>
        /// Upper bound for waiting on events and on the example process: 90 seconds, which is 90000
        /// milliseconds when passed to Process.WaitForExit.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

        private readonly ClientFixture fixture;
        private readonly IVpnServicesProxy vpnServices;

        public ClientTests(ClientFixture fixture)
        {
            this.fixture = fixture;
            vpnServices = fixture.VpnServices;
        }

        [Fact]
        public async Task StartupKeepsTheTokenAndListsCountriesByName()
        {
            // Subscribed before sign-in so a countries event raised during sign-in is caught;
            // TrySetResult keeps the first list and ignores any later raise.
            var received = new TaskCompletionSource<List<VpnServerCountry>>();
            EventHandler<EventArgs<List<VpnServerCountry>>> handler = (sender, e) => received.TrySetResult(e.Data);
            vpnServices.CountriesReceivedEvent += handler;

            await fixture.SignInAnonymously();
            // Detached once sign-in returns; the list already captured is awaited further down.
            vpnServices.CountriesReceivedEvent -= handler;

            // CarrierAccessTokens is keyed by carrier id; the entry for carrier first must hold a
            // non-empty string token.
            var tokens = fixture.Container.Resolve<ICarrierAccessTokensProvider>().CarrierAccessTokens;
            Assert.False(string.IsNullOrEmpty((string)tokens["first"]));
            var countries = await received.Task;
            // Each backend country is mapped through ToVpnCountry and the display names are
            // sorted, so the order the backend sends does not matter.
            Assert.Equal(new[] { "Germany", "Japan", "United States" }, countries.Select(x => vpnServices.ToVpnCountry(x).CountryName).OrderBy(x => x));
        }

        [Fact]
        public async Task FailedConnectGoesBackToDisconnectedAndKeepsNoCountry()
        {
            await fixture.SignInAnonymously();
            // Recording starts after sign-in, so only the states of the connect below are
            // captured.
            var states = RecordStates();

            // The country comes from the list loaded at sign-in; First throws if us is missing.
            var error = await vpnServices.Connect(vpnServices.Countries.First(x => x.Country == "us"));

            Assert.Equal(ServiceError.ServiceTcpClientNotConnected, error);
            // The connect returns its error instead of throwing, and the Windows service named by
            // the fixture must still be Running afterwards.
            Assert.Equal(ServiceControllerStatus.Running, new ServiceController(ClientFixture.ServiceName).Status);
            Assert.Equal(new[] { VpnConnectionState.Connecting, VpnConnectionState.Disconnected }, states.Take(2).ToArray());
            // A failed attempt must not be stored as the last connected country.
            Assert.False(fixture.Container.Resolve<ILastConnectedCountryProvider>().Exists);

            // A connect that throws (no country yet, as an automatic reconnect before any connect
            // asks for) ends as well.
            Assert.Equal(ServiceError.NotLogged, await vpnServices.Connect(null));
            // The null connect must also leave the proxy Disconnected rather than stuck in
            // Connecting.
            Assert.Equal(VpnConnectionState.Disconnected, vpnServices.CurrentConnectionState);
        }

        /// <summary>
        /// Disconnect only asks the SDK to stop a tunnel that is up; Reconnect disconnects, then
        /// connects again.
        /// </summary>
        [Fact]
        public async Task DisconnectAndReconnectFollowTheStateRules()
        {
            await fixture.SignInAnonymously();
            // Set explicitly because the proxy is shared and an earlier test may have left another
            // state; what Disconnect raises depends on it.
            vpnServices.CurrentConnectionState = VpnConnectionState.Disconnected;
            var states = RecordStates();

            await vpnServices.Disconnect();
            // From Disconnected, the only state change Disconnect makes is Disconnecting.
            Assert.Equal(new[] { VpnConnectionState.Disconnecting }, states.ToArray());

            var error = await vpnServices.Reconnect(vpnServices.Countries.First(x => x.Country == "de"));

            Assert.Equal(ServiceError.ServiceTcpClientNotConnected, error);
            // The queue still holds the Disconnecting from the Disconnect call above, so this
            // expects Reconnect to add only Connecting and then Disconnected after it.
            Assert.Equal(new[] { VpnConnectionState.Disconnecting, VpnConnectionState.Connecting, VpnConnectionState.Disconnected }, states.Take(3).ToArray());
        }

        /// <summary>
        /// When the network comes back, the supported networks decide: none allowed gives
        /// TryingConnect(false); other networks allowed (this machine's wired interface) connect
        /// again to the last country.
        /// </summary>
        [Fact]
        public async Task NetworkBackConnectsAgainOnlyOnASupportedNetwork()
        {
            await fixture.SignInAnonymously();
            var supportedNetworks = fixture.Container.Resolve<ISupportedNetworks>();
            // With every network kind disabled, AutoConnection must answer false when the network
            // comes back.
            supportedNetworks.PublicWifi = supportedNetworks.PrivateWifi = supportedNetworks.OtherNetworks = false;

            Assert.False(await NetworkBack());

            // Its result is ignored; this attempt only comes before the next network events.
            await vpnServices.Connect(vpnServices.Countries.First(x => x.Country == "us"));
            // The network is back already: one more up event does not ask again (a reconnect
            // asks after its 3 seconds' wait).
            await Assert.ThrowsAsync<TimeoutException>(() => NetworkBack(false, TimeSpan.FromSeconds(6)));
            // Allowing other networks lets the next up event lead to a connect attempt.
            supportedNetworks.OtherNetworks = true;
            var states = RecordStates();
            var attemptEnded = new TaskCompletionSource<bool>();
            // Handlers run in subscription order, so the recorder above has already queued the
            // state when this check runs; a Disconnected after a recorded Connecting marks the end
            // of the automatic attempt.
            vpnServices.ConnectionStateChanged += (sender, e) =>
            {
                if (e.Data == VpnConnectionState.Disconnected && states.Contains(VpnConnectionState.Connecting))
                {
                    attemptEnded.TrySetResult(true);
                }
            };

            Assert.True(await NetworkBack());

            // A true from NetworkBack only reports the decision, so this waits up to 90 seconds
            // for the attempt itself to finish.
            Assert.True(await attemptEnded.Task.WithTimeout(Timeout));
        }

        [Fact]
        public async Task LogOffEndsTheTokenAtTheBackend()
        {
            await fixture.SignInAnonymously();
            // The token is read before log-off so it can still be used afterwards.
            var token = (string)fixture.Container.Resolve<ICarrierAccessTokensProvider>().CarrierAccessTokens["first"];

            await vpnServices.LogOffIfNecessary();

            // Asking the backend directly with the old token shows that the backend ended it, not
            // only that the client forgot it.
            var provide = await new BackendService(new Uri(fixture.BackendAddress)).ProvideAsync(
                new ProvideParams(new VpnNode(new Carrier("first", token), "us"), token, false, ProtocolType.HydraTcp, "1.0", "1.0"));
            Assert.Equal(ResponseResult.NotAuthorized, provide.Result);
        }

        [Fact]
        public void SdkStatisticsBecomeTrafficAndItsText()
        {
            var traffic = new TaskCompletionSource<VpnTraffic>();
            vpnServices.TrafficChanged += (sender, e) => traffic.TrySetResult(e.Data);

            RaiseSdkStatistics(new VpnStatistics { BytesReceived = 1073741824, BytesSent = 2048 });

            // No await: TrafficChanged must already have been raised inside RaiseSdkStatistics.
            Assert.True(traffic.Task.IsCompleted);
            Assert.Equal(new VpnTraffic(1073741824, 2048), traffic.Task.Result);
            var formatter = fixture.Container.Resolve<ITrafficDataFormatter>();
            // 1073741824 is 1024 cubed, so it becomes 1.00 Gb with two decimals; 2048 is 2 times
            // 1024 and becomes 2 Kb with none.
            Assert.Equal("1.00 Gb", formatter.Format(traffic.Task.Result.BytesReceived));
            Assert.Equal("2 Kb", formatter.Format(traffic.Task.Result.BytesSent));
        }

        /// <summary>
        /// The example, run as its own program, sets NLog up and the app's logic logs to the file.
        /// </summary>
        [Fact]
        public void ExampleLogsToTheFileNLogConfigurationSetsUp()
        {
            // A fresh folder per run, so the Single lookup below can find only the log written by
            // this run.
            var home = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            var backend = new BackendServer();
            // The port the example's App.config names.
            backend.Start(47310);
            try
            {
                // UseShellExecute must be false for EnvironmentVariables to apply to the started
                // process.
                var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VpnClientExample.exe")) { UseShellExecute = false };
                // Points the example's data folder at home; the log is then looked for under
                // ExampleVendor_Co/VpnClientExample/logs in it.
                start.EnvironmentVariables["XDG_DATA_HOME"] = home;
                using (var example = Process.Start(start))
                {
                    // WaitForExit returns false if the example is still running after 90 seconds.
                    Assert.True(example.WaitForExit((int)Timeout.TotalMilliseconds));
                    Assert.Equal(0, example.ExitCode);
                }
            }
            finally
            {
                // Stopped in finally so the fixed port is released even when the example fails.
                backend.Stop();
            }

            var log = Directory.GetFiles(Path.Combine(home, "ExampleVendor_Co", "VpnClientExample", "logs"), "*.log").Single();
            // The line must come from the TRACE level of the VpnService logger, so this also
            // checks that the NLog layout includes level and logger name.
            Assert.Contains("|TRACE|BrabeTia.Logic.Vpn.VpnService|Fetched 3 countries", File.ReadAllText(log));
        }

        [Fact]
        public async Task EmailSignInLogsInEachProjectAsACarrier()
        {
            // Starts from an empty token set, so every token found afterwards came from this
            // sign-in.
            fixture.Container.Resolve<ICarrierAccessTokensProvider>().CarrierAccessTokens = new System.Collections.Specialized.ListDictionary();

            Assert.True(await vpnServices.LogOn("user@first.example", "first-password"));
            await vpnServices.FetchCountries();

            var tokens = fixture.Container.Resolve<ICarrierAccessTokensProvider>().CarrierAccessTokens;
            Assert.Equal(new[] { "first", "second" }, tokens.Keys.Cast<string>().OrderBy(x => x));
            // The union of both carriers' countries: de, jp and us from first plus fr from second,
            // sorted.
            Assert.Equal(new[] { "de", "fr", "jp", "us" }, vpnServices.Countries.Select(x => x.Country).OrderBy(x => x));
        }

        [Fact]
        public async Task EmailSignInFailureGivesTheProvidersMessage()
        {
            var wrongPassword = await Assert.ThrowsAsync<BusinessLayerException>(() => vpnServices.LogOn("user@first.example", "wrong"));
            var unknownEmail = await Assert.ThrowsAsync<BusinessLayerException>(() => vpnServices.LogOn("nobody@first.example", "first-password"));

            // Each message is the provider's text followed by Environment.NewLine.
            Assert.Equal("The password is incorrect." + Environment.NewLine, wrongPassword.Message);
            Assert.Equal("There is no account with this e-mail address." + Environment.NewLine, unknownEmail.Message);
        }

        /// <summary>
        /// ConcurrentQueue because state events can be raised on other threads; the handler stays
        /// attached, so the queue keeps growing after the test that made it.
        /// </summary>
        private ConcurrentQueue<VpnConnectionState> RecordStates()
        {
            var states = new ConcurrentQueue<VpnConnectionState>();
            vpnServices.ConnectionStateChanged += (sender, e) => states.Enqueue(e.Data);
            return states;
        }

        /// <summary>
        /// Reports the network down (unless it is not), then back, and gives what AutoConnection
        /// decided.
        /// </summary>
        private async Task<bool> NetworkBack(bool down = true, TimeSpan? timeout = null)
        {
            // The handler is attached before the reports, so a TryingConnect raised while a report
            // is being handled is not missed.
            var autoConnection = fixture.Container.Resolve<IAutoConnection>();
            var trying = new TaskCompletionSource<bool>();
            EventHandler<EventArgs<bool>> handler = (sender, e) => trying.TrySetResult(e.Data);
            autoConnection.TryingConnect += handler;

            if (down)
            {
                fixture.Network.Report(false);
            }

            fixture.Network.Report(true);

            try
            {
                return await trying.Task.WithTimeout(timeout ?? Timeout);
            }
            finally
            {
                // Detached even when the wait times out, so a later call gets a fresh handler.
                autoConnection.TryingConnect -= handler;
            }
        }

        /// <summary>
        /// Raises the SDK's StatisticsChanged as its connection service does when the service
        /// reports traffic (the engine that counts it cannot run here).
        /// </summary>
        private static void RaiseSdkStatistics(VpnStatistics statistics)
        {
            var sdk = HydraIoc.Container.Resolve<IHydraSdk>();
            // The event's delegate lives in a private instance field with the event's name;
            // invoking it is how code outside the class raises the event, and it needs at least
            // one subscriber or the field is null.
            var statisticsChanged = sdk.GetType().GetField(nameof(IHydraSdk.StatisticsChanged), BindingFlags.Instance | BindingFlags.NonPublic);
            ((EventHandler<VpnStatisticsChangedEventArgs>)statisticsChanged.GetValue(sdk)).Invoke(sdk, new VpnStatisticsChangedEventArgs(statistics));
        }
    }

    internal static class TaskExtensions
    {
        /// <summary>
        /// Task.WhenAny returns whichever finishes first; if the delay wins, TimeoutException is
        /// thrown while the task keeps running unobserved.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
            {
                throw new TimeoutException();
            }

            // Awaiting the finished task again gives its result or rethrows its exception.
            return await task;
        }
    }
}
