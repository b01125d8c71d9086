/*
 * Checks how BackendService maps the replies of a local BackendServer that BackendFixture starts
 * once for the whole test class on a port it chooses itself. Most tests first sign in anonymously
 * through SignIn to get a Carrier with a new token, build a provide request with Provide, and then
 * check one part of the mapping: result codes and raw results, error texts, refused connections,
 * handed-out credentials and servers, the hashes remote config announces, and the domain and rule
 * lists fetched with those hashes. Because the server is shared, tests that end a token sign in
 * again first instead of reusing another test's carrier.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Backend.UserApi;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using BackendStandIn;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hydra.Sdk.Windows.Tests
{
    /// <summary>
    /// One backend stand-in on a free loopback port for all tests of a class.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        public BackendFixture()
        {
            Server = new BackendServer();
            // Start without a port lets the server choose one; Address reads it back through Port.
            Server.Start();
        }

        public BackendServer Server { get; }

        /// <summary>
        /// The trailing slash makes relative URIs append to the root, as the no-such-api path below
        /// does.
        /// </summary>
        public Uri Address => new Uri($"http://127.0.0.1:{Server.Port}/");

        public void Dispose()
        {
            // Called by xUnit once every test of the class has run.
            Server.Stop();
        }
    }

    /// <summary>
    /// The backend client as the SDK uses it (Backend.UserApi.BackendService), against the
    /// stand-in: the reply envelope, the token, the transport, and the calls for locations,
    /// bypass domains and network rules.
    /// </summary>
    public class BackendServiceTests : IClassFixture<BackendFixture>
    {
        /// <summary>
        /// Default carrier for SignIn, also passed explicitly to remote config below.
        /// </summary>
        private const string CarrierId = "first";

        private readonly BackendFixture backend;
        private readonly BackendService service;

        public BackendServiceTests(BackendFixture backend)
        {
            this.backend = backend;
            service = new BackendService(backend.Address);
        }

        // The reply envelope

        [Fact]
        public async Task ResultCodeOfAReplyIsKeptAndTheCallStillSucceeds()
        {
            Carrier carrier = await SignIn();

            // For jp the backend answers with a result code instead of an error.
            var provide = await service.ProvideAsync(Provide(carrier, "jp"));

            // A result code alone does not fail the call: IsSuccess stays true while Result holds
            // the parsed enum and RawResult the text as sent.
            Assert.True(provide.IsSuccess);
            Assert.Equal(ResponseResult.ServerUnavailable, provide.Result);
            Assert.Equal("SERVER_UNAVAILABLE", provide.RawResult);
        }

        [Fact]
        public async Task ErrorKeyFailsTheCallWithItsTextAndResult()
        {
            var login = await service.LoginAsync(
                new LoginParams("no-such-carrier", Guid.NewGuid().ToString("N"), AuthenticationMethod.Anonymous, string.Empty));

            Assert.False(login.IsSuccess);
            // An error key fails the call: its text goes to Error, and the result becomes
            // NotFound.
            Assert.Equal("Unknown carrier no-such-carrier", login.Error);
            Assert.Equal(ResponseResult.NotFound, login.Result);
        }

        [Fact]
        public async Task BodyThatIsNotJsonFailsTheCall()
        {
            // Requests go to a path the server does not serve, so the body it returns cannot be
            // read as the expected JSON.
            var misplaced = new BackendService(new Uri(backend.Address, "no-such-api/"));

            var isVpn = await misplaced.IsVpnAsync();

            Assert.False(isVpn.IsSuccess);
        }

        // The token

        [Fact]
        public async Task TokenEndedByLogoutIsRejected()
        {
            Carrier carrier = await SignIn();
            Assert.True((await service.LogoutAsync(new LogoutParams(carrier.Token))).IsSuccess);

            var provide = await service.ProvideAsync(Provide(carrier, "us"));

            Assert.Equal(ResponseResult.NotAuthorized, provide.Result);
            // Contains rather than Equal, so RawResult may carry more text around the code.
            Assert.Contains("NOT_AUTHORIZED", provide.RawResult);
        }

        // The transport

        [Fact]
        public async Task RefusedConnectionIsAFailedResultNotAnException()
        {
            // Binding port 0 lets the system pick a free port; once the listener stops, nothing
            // listens there and connecting is refused.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var unreachable = new BackendService(new Uri($"http://127.0.0.1:{closedPort}/"));

            var isVpn = await unreachable.IsVpnAsync();

            Assert.False(isVpn.IsSuccess);
            // A refused connection is reported as NotResponding in the result instead of as a
            // thrown exception.
            Assert.Equal(ResponseResult.NotResponding, isVpn.Result);
        }

        // Provide as the SDK reads it

        [Fact]
        public async Task ProvideGivesCredentialsAndTheServersOfTheAskedCountry()
        {
            Carrier carrier = await SignIn();

            var provide = await service.ProvideAsync(Provide(carrier, "us"));

            Assert.True(provide.IsSuccess, provide.Error);
            Assert.Equal("us", provide.UserCountry);
            Assert.False(string.IsNullOrEmpty(provide.UserName));
            Assert.False(string.IsNullOrEmpty(provide.Password));
            // Ports arrive as strings, one per provided server, in the order the backend lists
            // them.
            Assert.Equal(new[] { "4431", "4432" }, provide.ProvidedServers.Select(server => server.Port));
            Assert.Equal(ProtocolType.HydraTcp.Type, provide.ProtocolType.Type);
        }

        [Fact]
        public async Task VerifyAcceptsTheCredentialsProvideHandedOut()
        {
            Carrier carrier = await SignIn();
            var provide = await service.ProvideAsync(Provide(carrier, "us"));

            // Verify gets the user name and password that provide handed out for us.
            var verify = await service.VerifyAsync(new VerifyParam(provide.UserName, provide.Password));

            Assert.True(verify.IsSuccess, verify.Error);
            Assert.Equal(ResponseResult.Ok, verify.Result);
        }

        [Fact]
        public async Task RemoteConfigWithoutABypassListLeavesItsHashUnset()
        {
            Carrier carrier = await SignIn("second");

            var remoteConfig = await service.RemoteConfigAsync(new RemoteConfigParams(carrier.Token, "device", "second"));

            Assert.True(remoteConfig.IsSuccess, remoteConfig.Error);
            // Carrier second has no bypass list, so its bypass hash stays null while the networks
            // list hash is still set.
            Assert.Null(remoteConfig.ByPassHash);
            Assert.NotNull(remoteConfig.ClientNetworksListHash);
        }

        // Locations, bypass domains and network rules

        [Fact]
        public async Task LocationsListTheCarriersCustomLocations()
        {
            Carrier carrier = await SignIn();

            var locations = await service.LocationsAsync(new LocationsParams(carrier, ProtocolType.HydraTcp));

            Assert.True(locations.IsSuccess, locations.Error);
            // Custom locations of carrier first, in the order the backend returns them.
            Assert.Equal(new[] { "optimal", "streaming" }, locations.Locations);
        }

        [Fact]
        public async Task BypassDomainsAreFetchedWithTheHashRemoteConfigAnnounced()
        {
            Carrier carrier = await SignIn();
            var provide = await service.ProvideAsync(Provide(carrier, "de"));
            // Remote config gives the hashes that the bypass and network-rule requests must carry.
            var remoteConfig = await service.RemoteConfigAsync(new RemoteConfigParams(carrier.Token, "device", CarrierId));

            var bypass = await service.BypassDomainsAsync(
                new BypassDomainsParams(carrier, provide.ProvidedServers.First(), remoteConfig.ByPassHash));

            Assert.True(bypass.IsSuccess, bypass.Error);
            Assert.Equal(new[] { "bank.example", "intranet.example" }, bypass.Domains);
        }

        [Fact]
        public async Task NetworkRulesAreFetchedAsJsonTextWithTheHashRemoteConfigAnnounced()
        {
            Carrier carrier = await SignIn();
            var provide = await service.ProvideAsync(Provide(carrier, "de"));
            var remoteConfig = await service.RemoteConfigAsync(new RemoteConfigParams(carrier.Token, "device", CarrierId));

            var rules = await service.NetworkRulesAsync(
                new NetworkRulesParams(carrier, provide.ProvidedServers.First(), remoteConfig.ClientNetworksListHash));

            Assert.True(rules.IsSuccess, rules.Error);
            // Rules arrive as raw JSON text; parsing it as an array gives the rule types in order,
            // wifi before lan.
            Assert.Equal(new[] { "wifi", "lan" }, JArray.Parse(rules.Rules).Select(rule => (string)rule["type"]));
        }

        private async Task<Carrier> SignIn(string carrierId = CarrierId)
        {
            var login = await service.LoginAsync(
                new LoginParams(carrierId, Guid.NewGuid().ToString("N"), AuthenticationMethod.Anonymous, string.Empty));
            Assert.True(login.IsSuccess, login.Error);
            // The carrier pairs the id with the token from this login for later requests.
            return new Carrier(carrierId, login.AccessToken);
        }

        private static ProvideParams Provide(Carrier carrier, string country)
        {
            // Protocol HydraTcp, which the provide test checks is echoed back.
            return new ProvideParams(new VpnNode(carrier, country), carrier.Token, false, ProtocolType.HydraTcp, "1.0", "1.0");
        }
    }
}
