/*
 * Drives a Windows VPN client: it signs in against a backend API and requests a provide
 * (credentials and servers) for a node. It then merges remote config, bypass domains and network
 * rules, and passes a built HydraConfigParams to VpnConnectionService to open the tunnel. State
 * lives in vpnConnectionState and the connectStarted and disconnectStarted flags, and every change
 * is raised through VpnConnectionStateChanged. The cached provide in Provides is shared by
 * connecting, rule fetching and reporting, and a successful login or logout clears it. Events from
 * the connection, network, reconnect and power services feed back into connect and disconnect or
 * are re-raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Backend.UserApi;
using Backend.UserApi.Misc;
using Backend.UserApi.Model;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Hydra.Sdk.Windows.Config;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Misc;
using Hydra.Sdk.Windows.Network;
using Hydra.Sdk.Windows.Provider;
using Hydra.Sdk.Windows.Reporting;
using Hydra.Sdk.Windows.Reporting.Events;
using Hydra.Sdk.Windows.Reporting.Events.EndEvents;
using Hydra.Sdk.Windows.Reporting.Events.StartEvents;
using Hydra.Sdk.Windows.Services;

namespace Hydra.Sdk.Windows
{
    internal class HydraSdk : IHydraSdk
    {
        /// <summary>
        /// Error codes that make a provide count as failed even when its request reported success;
        /// IsProvidesResponseNonSuccess looks for them as substrings of the raw response text, and
        /// DisconnectAndReturnConnectionInfo separately checks that text for NOT_AUTHORIZED.
        /// </summary>
        private static readonly string[] NonSuccessResponses = { "TRAFFIC_EXCEED", "NOT_AUTHORIZED", "SERVER_UNAVAILABLE", "USER_SUSPENDED" };

        /// <summary>
        /// Static, so one count is shared by every HydraSdk instance in the process; UpdateProvide
        /// logs the value before incrementing it, so the first call logs 0, and that trace line is
        /// its only use.
        /// </summary>
        private static int provideCounter = 0;

        private readonly IBackendService backendService;
        private readonly IReconnectService reconnectService;
        private readonly INetworkService networkService;
        private readonly IReportSender reportSender;
        private readonly Network.Rules.IConnectionRulesStorage rulesStorage;
        private readonly INetworkHelper networkHelper;

        /// <summary>
        /// Measures from the start of a connect attempt, started in InitConnection once the provide
        /// checks pass, to the Connected event; SendConnectionStartEvent stops it, reports
        /// ElapsedMilliseconds as Duration and resets it.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

        private readonly Config.IConfigFileManager configFileManager;

        /// <summary>
        /// Attempt id: a new GUID string for each InitConnection run that passes the provide
        /// checks, sent as Caid in every start and end report of that attempt.
        /// </summary>
        private string caid;

        /// <summary>
        /// Timestamp from GetTimestamp on UTC now, sent as Catime, Epoch and Time in reports;
        /// InitConnection sets it when a connect begins and StopVpn overwrites it when a stop
        /// begins, so end reports after StopVpn carry the stop time.
        /// </summary>
        private long catime;
        /// <summary>
        /// Set only in InitConnection, together with catime; FillConnectionEndEvent subtracts it
        /// from the current timestamp to get Duration, and StopVpn does not change it.
        /// </summary>
        private long connectionStarted;

        /// <summary>
        /// Last remote config fetched by UpdateRemoteConfig; it keeps the value of an earlier
        /// attempt whenever UpdateRemoteConfig skips the fetch, and is null before the first one,
        /// which InitConnection allows for through remoteConfigResponse?.PatchData.
        /// </summary>
        private RemoteConfigResponse remoteConfigResponse;

        private CurrentServerInfo currentServer;

        // ReSharper disable once InconsistentNaming
        private volatile VpnConnectionState vpnConnectionState;

        private VpnNode defaultNode;

        /// <summary>
        /// True while InitConnection runs, so a second connect call returns
        /// PreviousConnectionNotFinished instead of running in parallel; StopVpn clears it as well.
        /// volatile so a write made on one thread is seen by a read on another.
        /// </summary>
        private volatile bool connectStarted;
        /// <summary>
        /// Keeps StopVpn from running twice at once: set when a stop begins and cleared only after
        /// the network service has been restarted.
        /// </summary>
        private volatile bool disconnectStarted;
        /// <summary>
        /// While true, HandleConnectionStop ignores the network service's ConnectionStopped event
        /// instead of disconnecting. EnableKillSwitch and the StartVpnKillSwitch overloads that
        /// take no response set it; StopVpn and DisableKillSwitch clear it.
        /// </summary>
        private bool killSwitchEnabled;

        /// <summary>
        /// Application version sent with each provide request; the constructor seeds it from
        /// BackendConfigurationProvider, and a Provide argument fills it only while it is still
        /// empty.
        /// </summary>
        private string appVersion;
        private string assemblyVersion;

        /// <summary>
        /// Token of the signed-in user that IsLoggedIn and CurrentCarrier are built from; the
        /// single-argument Login sets it on success, SetVpnAccessToken sets it directly, and the
        /// parameterless Logout clears it on success.
        /// </summary>
        private string vpnAccessToken;

        public event EventHandler<ConnectionStateChangedEventArgs> VpnConnectionStateChanged;
        public event EventHandler<ShouldBeConnectAfterSuspendEventArgs> ShouldBeConnectAfterSuspend;
        public event EventHandler<UnsecureDomainBlockedEventArgs> UnsecureDomainBlocked;
        public event EventHandler<UnsafeResourceBlockedEventArgs> UnsafeResourceBlocked;
        public event EventHandler<VpnStatisticsChangedEventArgs> StatisticsChanged;
        public event EventHandler<VpnConnectedChangedEventArgs> ConnectedChanged;
        public event EventHandler<VpnCurrentServerChangedEventArgs> CurrentServerChanged;
        public event EventHandler<VpnDisconnectedEventArgs> Disconnected;
        public event EventHandler<VpnConnectedEventArgs> OnWakeUp;

        public string Ssid { get; set; }

        public VpnNode DefaultNode
        {
            get => defaultNode;
            set
            {
                // The carrier goes to the reconnect service before the node is stored; value must
                // not be null, because value.Carrier is read first and would throw.
                reconnectService.CurrentCarrier = value.Carrier;
                defaultNode = value;
            }
        }

        public CurrentServerInfo CurrentServer
        {
            get => currentServer;
            set
            {
                // object.Equals handles null on either side and otherwise uses CurrentServerInfo's
                // Equals, so setting an equal value stores nothing and raises no
                // CurrentServerChanged; only a change is stored and announced.
                if (Equals(currentServer, value))
                    return;

                currentServer = value;
                CurrentServerChanged?.Invoke(this, new VpnCurrentServerChangedEventArgs(value));
            }
        }

        public VpnConnectionState VpnConnectionState
        {
            get => vpnConnectionState;
            private set => vpnConnectionState = value;
        }

        public bool UseProxy
        {
            get => backendService.UseProxy;
            set
            {
                // The setter puts the API client and the report sender on the same proxy choice;
                // the getter reads only the backend service's value.
                backendService.UseProxy = value;
                reportSender.UseProxy = value;
            }
        }

        public IRulesService RulesService { get; }

        public IFireshieldService FireshieldService { get; }

        /// <summary>
        /// Reads the connection service's own status, which can differ from VpnConnectionState;
        /// Disconnect uses this flag to decide whether StopVpn runs at all.
        /// </summary>
        public bool IsConnected => VpnConnectionService.IsConnected;

        /// <summary>
        /// True for any non-empty token, whether it came from Login or SetVpnAccessToken; it is not
        /// checked with the server.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(vpnAccessToken);

        public VpnStatistics Statistics => VpnConnectionService.Statistics;

        public IList<string> BypassDomainsList
        {
            get
            {
                // Server-side entries come first, then client additions, and Union drops
                // duplicates by default string equality. For example, server {a.com, b.com} and
                // client {b.com, c.com} give [a.com, b.com, c.com]. A new list is built on every
                // read.
                var serverSide = HydraConfigurationProvider.Configuration.BypassDomains;
                var clientSide = HydraConfigurationProvider.Configuration.ClientBypassDomains;

                return serverSide.Union(clientSide).ToList();
            }
        }

        protected IBackendConfigurationProvider BackendConfigurationProvider { get; }
        protected HydraConfigurationProvider HydraConfigurationProvider { get; }
        protected VpnConnectionService VpnConnectionService { get; }

        protected ProvideResponse Provides { get; private set; }
        protected string InterfaceId { get; set; }
        protected ConnectionInfo Info { get; set; }

        /// <summary>
        /// A new Carrier is built on every read from the configured carrier id and the current
        /// token, so it reflects UpdateCarrierId and SetVpnAccessToken calls made since the last
        /// read.
        /// </summary>
        private Carrier CurrentCarrier => new Carrier(BackendConfigurationProvider.CarrierId, vpnAccessToken);

        public HydraSdk(
            IBackendService backendService,
            IBackendConfigurationProvider backendConfigurationProvider,
            HydraConfigurationProvider hydraConfigurationProvider,
            VpnConnectionService vpnConnectionService,
            IReconnectService reconnectService,
            IFireshieldService fireshieldService,
            Network.Rules.IConnectionRulesStorage rulesStorage,
            INetworkService networkService,
            IReportSender reportSender,
            INetworkHelper networkHelper,
            Config.IConfigFileManager configFileManager)
        {
            this.backendService = backendService;
            BackendConfigurationProvider = backendConfigurationProvider;
            HydraConfigurationProvider = hydraConfigurationProvider;
            VpnConnectionService = vpnConnectionService;
            this.reconnectService = reconnectService;
            // RulesService and reconnectService refer to the same object, whose
            // NetworkAppliedByRules event is routed to HandleReconnectRequest below.
            RulesService = reconnectService;
            FireshieldService = fireshieldService;
            this.rulesStorage = rulesStorage;
            this.networkService = networkService;
            this.reportSender = reportSender;
            this.networkHelper = networkHelper;
            this.configFileManager = configFileManager;

            // The connection-service handlers are attached before the initial state is set; the
            // state is written through the property rather than InvokeVpnConnectionStateChanged,
            // so no state event is raised during construction.
            SubscribeToVpnEvents();
            VpnConnectionState = VpnConnectionState.Disconnected;

            this.reconnectService.NetworkAppliedByRules += HandleReconnectRequest;
            this.networkService.ConnectionStopped += HandleConnectionStop;

            // Reporting handlers are attached only when the configuration enables reporting;
            // EnableReporting and DisableReporting attach or detach them later.
            if (HydraConfigurationProvider.Configuration.ReportSettings.EnableReporting)
            {
                EnableReportingInternal(HydraConfigurationProvider.Configuration.ReportSettings);
            }

            appVersion = BackendConfigurationProvider.ApplicationVersion;

            // Creates the local directory that NetworkRulesCache reads and writes before any rule
            // or bypass list is loaded.
            NetworkRulesCache.CreateNetworkRulesDurectory();
        }

        static HydraSdk()
        {
            // Runs once per process before the first instance is built; the |= adds TLS 1.2 to the
            // process-wide ServicePointManager protocols while keeping those already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Kills all network related to previous connection when network goes down or VPN process stops unexpectedly
        /// </summary>
        public async Task<bool> EnableKillSwitch()
        {
            // The flag is set before the service call, so a ConnectionStopped event raised during
            // the call is already ignored; it stays set whatever the call returns.
            killSwitchEnabled = true;

            return await VpnConnectionService.EnableKillSwitch().ConfigureAwait(false);
        }

        /// <summary>
        /// Exclude processes traffic from vpn connection. In another words all processes will use vpn connection except listed
        /// </summary>
        public async Task<bool> BypassProcesses(List<string> bypassProcesses)
        {
            return await VpnConnectionService.BypassProcesses(bypassProcesses).ConfigureAwait(false);
        }

        /// <summary>
        /// Initialize filter, should load before starting VPN connection
        /// </summary>
        /// <returns>Result of driver status</returns>
        public async Task<bool> InitNetFilter(string driverName)
        {
            return await VpnConnectionService.InitNetFilter(driverName).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops VPN service
        /// </summary>
        public async Task StopVpn()
        {
            // With the state already Disconnected there is nothing to stop, so repeated calls
            // after a finished stop return at once.
            if (VpnConnectionState == VpnConnectionState.Disconnected)
            {
                return;
            }

            // Prevent multiple "stops"
            if (disconnectStarted)
            {
                return;
            }

            // Clearing connectStarted lets a new connect begin after this stop, and clearing
            // killSwitchEnabled means ConnectionStopped events are no longer ignored by
            // HandleConnectionStop.
            connectStarted = false;
            disconnectStarted = true;
            killSwitchEnabled = false;

            InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnecting);

            // Order: stop the network service, tear the tunnel down, raise Disconnected, then
            // restart the network service after its delay; disconnectStarted is cleared only after
            // that restart, so a second StopVpn during any step returns early.
            this.networkService.StopService();

            this.catime = DateTimeOffset.UtcNow.GetTimestamp();

            await VpnConnectionService.Disconnect().ConfigureAwait(false);

            InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected);

            await this.networkService.StartServiceDelayed().ConfigureAwait(false);

            disconnectStarted = false;
        }

        /// <summary>
        /// Login to server
        /// </summary>
        /// <returns>LoginResponse</returns>
        public async Task<LoginResponse> Login(AuthMethod authMethod)
        {
            HydraLogger.Trace("before login project " + authMethod.Method.Method);

            // A missing token is sent as an empty string; the carrier id comes from the backend
            // configuration, unlike the overload that takes one.
            var loginParams = new LoginParams(BackendConfigurationProvider.CarrierId, BackendConfigurationProvider.DeviceId, authMethod.Method, authMethod.Token ?? string.Empty);

            HydraLogger.Trace($"login params: {loginParams}");

            var loginResponse = await SafeApiInvoke(() => backendService.LoginAsync(loginParams)).ConfigureAwait(false);

            // A successful login drops any cached provide, so the next connect requests a fresh
            // one, and its token becomes the one later calls use.
            if (loginResponse.IsSuccess)
            {
                ResetCredentials();
                vpnAccessToken = loginResponse.AccessToken;
            }

            HydraLogger.Trace($"login response: {loginResponse}");

            return loginResponse;
        }

        /// <summary>
        /// Login to server
        /// </summary>
        /// <returns>LoginResponse</returns>
        public async Task<LoginResponse> Login(string carrierId, AuthMethod authMethod)
        {
            HydraLogger.Trace("before login project " + authMethod.Method.Method);

            // The given carrier id is used for this request only; BackendConfigurationProvider
            // keeps its carrier id, so later calls use the configured one unless UpdateCarrierId
            // changes it.
            var loginParams = new LoginParams(carrierId, BackendConfigurationProvider.DeviceId, authMethod.Method, authMethod.Token ?? string.Empty);

            HydraLogger.Trace($"login params: {loginParams}");

            var loginResponse = await SafeApiInvoke(() => backendService.LoginAsync(loginParams)).ConfigureAwait(false);

            if (loginResponse.IsSuccess)
            {
                ResetCredentials();
            }

            HydraLogger.Trace($"login response: {loginResponse}");

            return loginResponse;
        }

        /// <summary>
        /// Logout the current carrier from server
        /// </summary>
        public async Task Logout()
        {
            // Logs out the carrier built from the configured id and current token; the token is
            // dropped only when the server confirms, so after a failed logout IsLoggedIn stays
            // true.
            if ((await Logout(CurrentCarrier).ConfigureAwait(false)).IsSuccess)
            {
                vpnAccessToken = null;
            }
        }

        /// <summary>
        /// Sets the carrier later calls use.
        /// </summary>
        public void UpdateCarrierId(string carrierId)
        {
            // InitConnection also sets the carrier id, from the node it connects to, so a later
            // connect overrides what is set here.
            BackendConfigurationProvider.UpdateCarrierId(carrierId);
        }

        /// <summary>
        /// Sets the access token later calls use.
        /// </summary>
        public void SetVpnAccessToken(string accessToken)
        {
            vpnAccessToken = accessToken;
        }

        /// <summary>
        /// Gets the countries of the current carrier
        /// </summary>
        public async Task<NodesResponse> GetCountries()
        {
            return await GetNodes(CurrentCarrier).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to the country of the current carrier
        /// </summary>
        public async Task<ConnectionInfo> StartVpn(string country, bool enableHydraLogs)
        {
            // Builds the node from the current carrier and the country and connects without kill
            // switch, requesting a fresh provide first.
            return await StartVpn(new VpnNode(CurrentCarrier, country), enableHydraLogs, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Logout from server
        /// </summary>
        /// <returns>LogoutResponse</returns>
        public async Task<LogoutResponse> Logout(Carrier carrier)
        {
            // On success only the cached provide is cleared; vpnAccessToken is handled by the
            // parameterless Logout, which calls this.
            var logoutParams = new LogoutParams(carrier.Token);

            var logoutResponse = await SafeApiInvoke(() => backendService.LogoutAsync(logoutParams)).ConfigureAwait(false);

            if (logoutResponse.IsSuccess)
            {
                ResetCredentials();
            }

            return logoutResponse;
        }

        /// <summary>
        /// Gets list of nodes on server
        /// </summary>
        /// <returns>NodesResponse</returns>
        public async Task<NodesResponse> GetNodes(Carrier carrier)
        {
            // Uses the protocol of the cached provide, or HydraTcp when none is cached; after a
            // login clears Provides, nodes are therefore listed for HydraTcp.
            var protocolType = EnsureProtocolType();

            var parameters = new NodesParams(carrier, protocolType);

            return await SafeApiInvoke(() => backendService.NodesAsync(parameters)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets list of custom locations on server
        /// </summary>
        /// <returns>LocationsResponse</returns>
        public async Task<LocationsResponse> GetCustomLocations(Carrier carrier)
        {
            var protocolType = EnsureProtocolType();

            var parameters = new LocationsParams(carrier, protocolType);

            return await SafeApiInvoke(() => backendService.LocationsAsync(parameters)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets current user from server
        /// </summary>
        public async Task<CurrentResponse> GetCurrentUser(Carrier carrier)
        {
            var parameters = new CurrentParams(carrier.Token);

            return await backendService.CurrentAsync(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets user traffic counters on server
        /// </summary>
        public async Task<CountersResponse> GetTrafficCounters(VpnNode node, string userName)
        {
            // A fresh provide for the node is requested first, replacing Provides and possibly
            // CurrentServer and the cached provide config, before the counters are asked for.
            await UpdateProvide(node).ConfigureAwait(false);

            var parameters = new CountersParams(node.Carrier.Token, userName);

            return await SafeApiInvoke(() => backendService.CountersAsync(parameters)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets users remaining traffic
        /// </summary>
        public async Task<RemainingTrafficResponse> GetRemainingTraffic(Carrier carrier)
        {
            var parameters = new RemainingTrafficParams(carrier.Token);

            return await SafeApiInvoke(() => backendService.RemainingTrafficAsync(parameters)).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets current remote config
        /// </summary>
        public async Task<RemoteConfigResponse> GetRemoteConfig(Carrier carrier)
        {
            var parameters = new RemoteConfigParams(carrier.Token, BackendConfigurationProvider.DeviceId, carrier.Id);

            var result = await SafeApiInvoke(() => backendService.RemoteConfigAsync(parameters)).ConfigureAwait(false);

            // While connected, rules for the new config's hash are downloaded into the cache
            // before the cache is loaded into rulesStorage; otherwise rulesStorage is reloaded
            // from whatever the cache already holds.
            if (VpnConnectionState.Equals(VpnConnectionState.Connected))
            {
                await FetchNetworkRules(carrier, result).ConfigureAwait(false);
            }
            
            UpdateNetworkRules(carrier);

            return result;
        }

        /// <summary>
        /// Get node provide 
        /// </summary>
        public async Task<ProvideResponse> Provide(VpnNode vpnNode, bool withCertificate, ProtocolType type, string appVersion)
        {
            // appVersion is filled from the argument only while the field is empty: when the field
            // already holds A from configuration, a call passing B still sends A.
            if (string.IsNullOrEmpty(this.appVersion))
            {
                this.appVersion = appVersion;
            }

            // Read once from this assembly and reused, see GetAssemblyVersion.
            var assemblyVersion = GetAssemblyVersion();

            var provideParams = new ProvideParams(vpnNode, vpnNode.Carrier.Token, withCertificate, type, assemblyVersion, this.appVersion);

            return await SafeApiInvoke(() => backendService.ProvideAsync(provideParams)).ConfigureAwait(false);
        }

        /// <summary>
        /// Get node provide with new optional parameter configVersion
        /// </summary>
        public async Task<ProvideResponse> Provide(VpnNode vpnNode, bool withCertificate, ProtocolType type, string appVersion, string configVersion)
        {
            // Same as the overload above, plus configVersion, which UpdateProvide fills with the
            // version held in ProvideConfigCache.
            if (string.IsNullOrEmpty(this.appVersion))
            {
                this.appVersion = appVersion;
            }

            var assemblyVersion = GetAssemblyVersion();

            var provideParams = new ProvideParams(vpnNode, vpnNode.Carrier.Token, withCertificate, type, assemblyVersion, this.appVersion, configVersion);

            return await SafeApiInvoke(() => backendService.ProvideAsync(provideParams)).ConfigureAwait(false);
        }

        /// <summary>
        /// Purchase
        /// </summary>
        public async Task<PurchaseResponse> Purchase(Carrier carrier, string type, string token)
        {
            var purchaseParams = new PurchaseParams(carrier.Token, type, token);

            var providesResponse = await SafeApiInvoke(() => backendService.PurchaseAsync(purchaseParams)).ConfigureAwait(false);

            return providesResponse;
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpn(VpnNode node)
        {
            // Connects without kill switch or service logs and with no cancellation, requesting a
            // fresh provide.
            return await StartVpn(node, false, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="enableHydraLogs">Allows to view service log</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpn(VpnNode node, bool enableHydraLogs, CancellationToken? cancellationToken)
        {
            try
            {
                // StartVpnInternal requests a fresh provide before connecting.
                return await StartVpnInternal(node, false, enableHydraLogs, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                // Cancellation and disposal reach the caller as exceptions after a trace entry.
                HydraLogger.Trace("Connecting interrupted by user", ex);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a result instead of a throw: the connect flag is
                // cleared, the network service restarted, Disconnected raised with error code 2,
                // and a ConnectionInfo carrying the exception is returned with UnknownProblem and
                // Unknown.
                connectStarted = false;
                networkService.StartService();

                InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);

                HydraLogger.Error("Unexpected failure", ex);

                return new ConnectionInfo
                {
                    ConnectionException = ex,
                    ServiceError = ServiceError.UnknownProblem,
                    ResponseResult = ResponseResult.Unknown
                };
            }
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="response">Response parameters for connection</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpn(VpnNode node, ProvideResponse response, CancellationToken? cancellationToken)
        {
            return await StartVpn(node, response, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="response">Response parameters for connection</param>
        /// <param name="enableHydraLogs">Allows to view service log</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpn(VpnNode node, ProvideResponse response, bool enableHydraLogs, CancellationToken? cancellationToken)
        {
            try
            {
                // The caller's response becomes the cached provide and InitConnection is told not
                // to request one, so it is used as given and neither CurrentServer nor the provide
                // config cache is updated from it.
                this.Provides = response;

                return await InitConnection(node, false, false, enableHydraLogs, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                HydraLogger.Trace("Connecting interrupted by user", ex);
                throw;
            }
            catch (Exception ex)
            {
                // Same failure handling as the overload that requests a provide.
                connectStarted = false;
                networkService.StartService();

                InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);

                HydraLogger.Error("Unexpected failure", ex);

                return new ConnectionInfo
                {
                    ConnectionException = ex,
                    ServiceError = ServiceError.UnknownProblem,
                    ResponseResult = ResponseResult.Unknown
                };
            }
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="response">Response parameters for connection</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpnKillSwitch(VpnNode node, ProvideResponse response, CancellationToken? cancellationToken)
        {
            return await StartVpnKillSwitch(node, response, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="response">Response parameters for connection</param>
        /// <param name="enableHydraLogging">Allows to view service log</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpnKillSwitch(VpnNode node, ProvideResponse response, bool enableHydraLogging, CancellationToken? cancellationToken)
        {
            try
            {
                // Like the StartVpn overload taking a response, except that InitConnection
                // receives enableKillSwitch true, which reaches the service as EnableKillSwitch in
                // the config.
                this.Provides = response;

                return await InitConnection(node, true, false, enableHydraLogging, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                HydraLogger.Trace("Connecting interrupted by user", ex);
                throw;
            }
            catch (Exception ex)
            {
                connectStarted = false;
                networkService.StartService();

                InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);

                HydraLogger.Error("Unexpected failure", ex);

                return new ConnectionInfo
                {
                    ConnectionException = ex,
                    ServiceError = ServiceError.UnknownProblem,
                    ResponseResult = ResponseResult.Unknown
                };
            }
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpnKillSwitch(VpnNode node, CancellationToken? cancellationToken)
        {
            // Connects with kill switch and without service logs, requesting a fresh provide.
            return await StartVpnKillSwitch(node, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="enableHydraLogs">Allows to view service log</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        public async Task<ConnectionInfo> StartVpnKillSwitch(VpnNode node, bool enableHydraLogs, CancellationToken? cancellationToken)
        {
            try
            {
                // Set before connecting so HandleConnectionStop ignores ConnectionStopped events
                // during and after the attempt.
                killSwitchEnabled = true;
                return await StartVpnInternal(node, true, enableHydraLogs, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                HydraLogger.Trace("Connecting interrupted by user", ex);
                throw;
            }
            catch (Exception ex)
            {
                connectStarted = false;
                networkService.StartService();

                InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);

                HydraLogger.Error("Unexpected failure", ex);

                return new ConnectionInfo
                {
                    ConnectionException = ex,
                    ServiceError = ServiceError.UnknownProblem,
                    ResponseResult = ResponseResult.Unknown
                };
            }
        }

        /// <summary>
        /// Disables kill switch 
        /// </summary>
        public async Task<bool> DisableKillSwitch()
        {
            // Cleared before the service call, so ConnectionStopped events lead to Disconnect
            // again whatever the call returns.
            killSwitchEnabled = false;

            return await VpnConnectionService.DisableKillSwitch().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds user bypass domains
        /// </summary>
        public void AddClientBypassDomains(IEnumerable<string> clientBypassDomains)
        {
            // Client entries appear in BypassDomainsList, which InitConnection reads when it
            // builds the next connection's config.
            HydraConfigurationProvider.Configuration.AddClientBypassDomains(clientBypassDomains);
        }

        /// <summary>
        /// Removes user bypass domains
        /// </summary>
        public void ClearClientBypassDomains()
        {
            HydraConfigurationProvider.Configuration.ClearClientBypassDomains();
        }

        /// <summary>
        /// Returns server side bypass domains
        /// </summary>
        public IEnumerable<string> GetServerSideBypassDomains()
        {
            // Returns the configuration's list itself; UpdateBypassDomains clears and refills it
            // from the cache on each UpdateRemoteConfig.
            return HydraConfigurationProvider.Configuration.BypassDomains;
        }

        /// <summary>
        /// Enables network throttling
        /// </summary>
        public async Task<bool> ThrottlingEnable()
        {
            // The throttling methods pass straight to VpnConnectionService and return its result.
            return await VpnConnectionService.ThrottlingEnable().ConfigureAwait(false);
        }

        /// <summary>
        /// Disables network throttling and clears all limits
        /// </summary>
        public async Task<bool> ThrottlingDisable()
        {
            return await VpnConnectionService.ThrottlingDisable().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds or updates a speed limit
        /// </summary>
        /// <param name="limit">Speed limit to add or update</param>
        public async Task<bool> ThrottlingSetSpeedLimit(SpeedLimit limit)
        {
            return await VpnConnectionService.ThrottlingSetSpeedLimit(limit).ConfigureAwait(false);
        }

        /// <summary>
        /// [Obsolete] Use ThrottlingSetSpeedLimit(SpeedLimit limit) instead
        /// </summary>
        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public async Task<bool> ThrottlingAddSpeedLimit(SpeedLimit limit)
        {
            return await VpnConnectionService.ThrottlingAddSpeedLimit(limit).ConfigureAwait(false);
        }

        /// <summary>
        /// [Obsolete] Use ThrottlingSetSpeedLimit(SpeedLimit limit) instead
        /// </summary>
        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public async Task<bool> ThrottlingUpdateSpeedLimit(SpeedLimit limit)
        {
            return await VpnConnectionService.ThrottlingUpdateSpeedLimit(limit).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears (disables) a speed limit
        /// </summary>
        public async Task<bool> ThrottlingClearSpeedLimit(SpeedLimit limit)
        {
            return await VpnConnectionService.ThrottlingClearSpeedLimit(limit).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a speed limit to a process
        /// </summary>
        /// <param name="processName">Process name (eg. firefox.exe)</param>
        public async Task<bool> ThrottlingAddProcess(string processName, SpeedLimit limit)
        {
            return await VpnConnectionService.ThrottlingAddProcess(processName, limit).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes a speed limit from a process
        /// </summary>
        /// <param name="processName">Process name (eg. firefox.exe)</param>
        public async Task<bool> ThrottlingRemoveProcess(string processName)
        {
            return await VpnConnectionService.ThrottlingRemoveProcess(processName).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears all processes from speed throttling
        /// </summary>
        public async Task<bool> ThrottlingRemoveAllProcesses()
        {
            return await VpnConnectionService.ThrottlingRemoveAllProcesses().ConfigureAwait(false);
        }

        /// <summary>
        /// Set process speed limits. This clears all existing rules.
        /// </summary>
        public async Task<bool> ThrottlingConfigure(ThrottlingConfiguration config)
        {
            return await VpnConnectionService.ThrottlingConfigure(config).ConfigureAwait(false);
        }

        public void EnableReporting(ReportSettings reportSettings)
        {
            EnableReportingInternal(reportSettings);
        }

        public void DisableReporting()
        {
            DisableReportingInternal();
        }

        protected async Task UpdateRemoteConfig(Carrier carrier)
        {
            // Runs only when a provide with at least one server is cached; otherwise
            // remoteConfigResponse and the bypass and rule lists keep their earlier values.
            if (Provides?.ProvidedServers != null && Provides.ProvidedServers.Any())
            {
                // The fresh config feeds the fireshield file check, then bypass domains and
                // network rules are reloaded from the local cache for this carrier.
                remoteConfigResponse = await GetRemoteConfig(carrier).ConfigureAwait(false);
                UpdateFireshiledConfiguration(remoteConfigResponse);
                UpdateBypassDomains(carrier);
                UpdateNetworkRules(carrier);
            }
        }

        protected void InvokeVpnConnectionStateChanged(VpnConnectionState connectionState)
        {
            // The state is stored before the event is raised, so handlers reading
            // VpnConnectionState see the new value; this overload reports error code 0.
            VpnConnectionState = connectionState;

            VpnConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState, 0));
        }

        protected void InvokeVpnConnectionStateChanged(VpnConnectionState connectionState, int errorCode)
        {
            // Same as above with the caller's error code.
            VpnConnectionState = connectionState;

            VpnConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState, errorCode));
        }

        private static async Task<TResult> SafeApiInvoke<TResult>(Func<Task<TResult>> method) where TResult : BaseResponse
        {
            // Awaits the call and returns its response as is; any exception the call throws
            // reaches the caller.
            return await method().ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="enableHydraLogs">Allows to view service log</param>
        /// <param name="enableKillSwitch">Indicates if should enable kill switch</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        private async Task<ConnectionInfo> StartVpnInternal(VpnNode node, bool enableKillSwitch, bool enableHydraLogs, CancellationToken? cancellationToken)
        {
            // Always requests a fresh provide, unlike the public overloads that take a response.
            return await InitConnection(node, enableKillSwitch, true, enableHydraLogs, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts VPN to specified node
        /// </summary>
        /// <param name="node">Node to connect</param>
        /// <param name="updateProvide">Indicates if provide should be requested from server</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="enableHydraLogs">Allows to view service log</param>
        /// <param name="enableKillSwitch">Indicates if should enable kill switch</param>
        /// <returns>ConnectionInfo with result of connection</returns>
        private async Task<ConnectionInfo> InitConnection(
            VpnNode node,
            bool enableKillSwitch,
            bool updateProvide,
            bool enableHydraLogs,
            CancellationToken? cancellationToken)
        {
            // A null token skips every check; otherwise cancellation is checked before the guards,
            // after the provide, before the remote config and before Connect, and throws
            // OperationCanceledException at the next check.
            cancellationToken?.ThrowIfCancellationRequested();

            // Compares the SDK's own state, not VpnConnectionService.IsConnected, and returns
            // without any state change.
            if (VpnConnectionState == VpnConnectionState.Connected)
            {
                return new ConnectionInfo
                {
                    ServiceError = ServiceError.AlreadyConnected
                };
            }

            if (connectStarted)
            {
                return new ConnectionInfo
                {
                    ServiceError = ServiceError.PreviousConnectionNotFinished
                };
            }

            cancellationToken?.ThrowIfCancellationRequested();

            // Set before the provide request, so the guard above also covers that first await.
            // Every exit path after this line but a cancellation resets it to false: the end of
            // this method, DisconnectAndReturnConnectionInfo, or the public catch blocks.
            connectStarted = true;

            // Subscribers see Connecting before the provide request starts.
            InvokeVpnConnectionStateChanged(VpnConnectionState.Connecting);

            if (updateProvide)
            {
                await UpdateProvide(node).ConfigureAwait(false);
            }

            cancellationToken?.ThrowIfCancellationRequested();

            // Switches the configured carrier to the node's, so CarrierId below, used for the
            // executables folder, and later CurrentCarrier reads use it.
            BackendConfigurationProvider.UpdateCarrierId(node?.Carrier?.Id);

            // Stopped for the duration of the connect attempt; restarted below only when Connect
            // fails or by the public catch blocks when the attempt throws, and otherwise by StopVpn
            // once the tunnel is torn down.
            networkService.StopService();

            // Setting DefaultNode also passes its carrier to the reconnect service;
            // HandleReconnectRequest and OnConnected read the node later.
            DefaultNode = node;

            HydraLogger.Trace("starting StartVpn method execution");

            InterfaceId = BestInterfaceProvider.GetBestInterface();

            HydraLogger.Trace("before UpdateProvide " + node.ServerRepresentation);

            cancellationToken?.ThrowIfCancellationRequested();

            await UpdateRemoteConfig(node.Carrier).ConfigureAwait(false);

            // Provides must be set by this point, either by UpdateProvide (also when the provide
            // failed) or by the StartVpn overloads that take a response.
            if (IsProvidesResponseNonSuccess())
            {
                return DisconnectAndReturnConnectionInfo();
            }

            HydraLogger.Trace("after UpdateCredentials, get credentials:" + Provides.Result);

            // catime and connectionStarted get the same timestamp here; only catime is changed
            // later, by StopVpn.
            catime = DateTimeOffset.UtcNow.GetTimestamp();
            connectionStarted = catime;
            caid = Guid.NewGuid().ToString();

            stopWatch.Start();

            // Servers lists every provided address in the provide's order. ProvideConfigPatch
            // comes from the provide, or from the cache when UpdateProvide swapped it in.
            // ConfigPatch is the "sd" section of the remote patch data, and FireshieldPatch is the
            // fireshield config saved locally.
            var configParams = new HydraConfigParams
            {
                UserHash = Provides.Password,
                ExecutablesFolder = "Hydra_" + BackendConfigurationProvider.CarrierId,
                Servers = Provides.ProvidedServers.Select(x => x.Address).ToArray(),
                CountryCode = node.ServerRepresentation,
                Certificate = Provides.Certificate,
                BypassDomains = BypassDomainsList,
                EnableHydraLogs = enableHydraLogs,
                ProvideConfigPatch = Provides.Config?.Data,
                ConfigPatch = ConfigPatcher.FindConfigPatch(remoteConfigResponse?.PatchData, "sd"),
                FireshieldPatch = configFileManager.GetFireshieldConfig(),
                EnableKillSwitch = enableKillSwitch
            };

            // The fireshield file rules are ensured and the current interface recorded for later
            // availability tests before Connect runs.
            await configFileManager.EnsureFileRules(configParams.FireshieldPatch).ConfigureAwait(false);
            NetworkAvailabilityTester.CurrentNetworkInterface = networkHelper.CurrentInterface;

            cancellationToken?.ThrowIfCancellationRequested();

            var response = await VpnConnectionService.Connect(configParams).ConfigureAwait(false);

            // A null response or one with a ServiceError counts as failure and restarts the
            // network service; after success it stays stopped until StopVpn restarts it.
            if (response == null || response.ServiceError != null)
            {
                networkService.StartService();
            }

            // Cleared on each return from Connect, whether it succeeded or failed.
            connectStarted = false;

            return response;
        }

        private async void HandleReconnectRequest(object sender, System.EventArgs e)
        {
            // Runs when the reconnect service applies network rules: with no DefaultNode there is
            // nothing to reconnect to; otherwise an open connection is stopped and the default
            // node connected again with a fresh provide.
            if (DefaultNode == null)
            {
                return;
            }

            if (IsConnected)
            {
                await Disconnect().ConfigureAwait(false);
            }

            await StartVpn(DefaultNode).ConfigureAwait(false);
        }

        private void OnConnected(object sender, System.EventArgs e)
        {
            // Connected is raised first, then bypass domains and network rules are fetched on a
            // thread-pool task that is not awaited, so this handler returns at once; the results
            // go to NetworkRulesCache, which UpdateBypassDomains and UpdateNetworkRules read on a
            // later refresh.
            InvokeVpnConnectionStateChanged(VpnConnectionState.Connected);
            Task.Run(async () =>
            {
                await FetchBypassDomains(DefaultNode.Carrier, remoteConfigResponse).ConfigureAwait(false);
                await FetchNetworkRules(DefaultNode.Carrier, remoteConfigResponse).ConfigureAwait(false);
            });
        }

        private async void HandleConnectionStop(object sender, System.EventArgs e)
        {
            // With killSwitchEnabled set, a stopped network connection leaves the tunnel state
            // alone; without it, Disconnect runs.
            if (killSwitchEnabled)
            {
                return;
            }

            await Disconnect().ConfigureAwait(false);
        }

        private void SubscribeToVpnEvents()
        {
            // OnConnected and OnDisconnected update the state; the lambdas re-raise each
            // connection-service event with this SDK as sender, and on Disconnected
            // ConnectedChanged(false) is raised before the original args are forwarded.
            VpnConnectionService.Connected += OnConnected;
            VpnConnectionService.Disconnected += OnDisconnected;
            VpnConnectionService.Connected += (_, args) =>
            {
                ConnectedChanged?.Invoke(this, new VpnConnectedChangedEventArgs(true));
            };
            VpnConnectionService.Disconnected += (_, args) =>
            {
                ConnectedChanged?.Invoke(this, new VpnConnectedChangedEventArgs(false));
                Disconnected?.Invoke(this, args);
            };
            VpnConnectionService.StatisticsChanged += (_, args) =>
            {
                StatisticsChanged?.Invoke(this, args);
            };
            VpnConnectionService.UnsecureDomainBlocked += (_, args) =>
            {
                UnsecureDomainBlocked?.Invoke(this, args);
            };
            VpnConnectionService.UnsafeResourceBlocked += (_, args) =>
            {
                UnsafeResourceBlocked?.Invoke(this, args);
            };

            // PowerModeChanged is a static Windows event; SystemEventsPowerModeChanged handles
            // suspend and resume.
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
        }

        private void UpdateBypassDomains(Carrier carrier)
        {
            // Replaces the configuration's server-side bypass list with the cached one for this
            // carrier; the client list is left as is.
            var bypassDomains = NetworkRulesCache.GetBypassDomains(carrier.Id);

            HydraConfigurationProvider.Configuration.ClearBypassDomains();
            HydraConfigurationProvider.Configuration.AddBypassDomains(bypassDomains);
        }

        private void UpdateNetworkRules(Carrier carrier)
        {
            var rules = NetworkRulesCache.GetNetworkRules(carrier.Id);

            // Remove then Add replaces any earlier entry for this carrier id with the cached
            // rules.
            rulesStorage.Rules.Remove(carrier.Id);
            rulesStorage.Rules.Add(carrier.Id, rules);
        }

        private async Task FetchBypassDomains(Carrier carrier, RemoteConfigResponse remoteConfigResponse)
        {
            // Skips the download when the config has no bypass hash, the cache already holds that
            // hash for this carrier, or no provide is cached; the request goes to the first
            // provided server, and the domains are saved one per line under the hash.
            if (string.IsNullOrWhiteSpace(remoteConfigResponse.ByPassHash)
                || NetworkRulesCache.IsBypassDomainsUpToDate(carrier.Id, remoteConfigResponse.ByPassHash)
                || Provides == null)
                return;

            var bypassDomainsParams = new BypassDomainsParams(carrier, Provides.ProvidedServers.First(), remoteConfigResponse.ByPassHash);
            var bypassDomainsResult = await backendService.BypassDomainsAsync(bypassDomainsParams).ConfigureAwait(false);

            NetworkRulesCache.SaveBypassDomains(carrier.Id, remoteConfigResponse.ByPassHash, string.Join(Environment.NewLine, bypassDomainsResult.Domains));
        }

        private async Task FetchNetworkRules(Carrier carrier, RemoteConfigResponse remoteConfigResponse)
        {
            // Same checks and flow as FetchBypassDomains, for the client network rules keyed by
            // ClientNetworksListHash.
            if (string.IsNullOrWhiteSpace(remoteConfigResponse.ClientNetworksListHash)
                || NetworkRulesCache.IsNetworkRulesUpToDate(carrier.Id, remoteConfigResponse.ClientNetworksListHash)
                || Provides == null)
                return;

            var networkRulesParams = new NetworkRulesParams(carrier, Provides.ProvidedServers.First(), remoteConfigResponse.ClientNetworksListHash);
            var networkRulesResult = await backendService.NetworkRulesAsync(networkRulesParams).ConfigureAwait(false);

            NetworkRulesCache.SaveNetworkRules(carrier.Id, remoteConfigResponse.ClientNetworksListHash, networkRulesResult.Rules);
        }

        private void UpdateFireshiledConfiguration(RemoteConfigResponse remoteConfigResponse)
        {
            // Needs a cached provide and non-blank patch data, and writes only when no fireshield
            // config is stored yet, so this method never replaces an existing local config with
            // the remote patch.
            if (Provides == null
                || string.IsNullOrWhiteSpace(remoteConfigResponse.PatchData))
            {
                return;
            }

            if (configFileManager.FireshieldConfigExists())
            {
                return;
            }

            var fireshieldConfigPatch = ConfigPatcher.FindConfigPatch(remoteConfigResponse?.PatchData, "fireshield");

            configFileManager.SaveFireshieldConfig(fireshieldConfigPatch);
        }

        private void OnDisconnected(object sender, VpnDisconnectedEventArgs args)
        {
            // Passes the service's own error code into the state event, unlike the fixed codes
            // used on other paths.
            InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, args.Error.Code);
        }

        private async void SystemEventsPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Resume with ReconnectOnWakeUp only raises OnWakeUp and leaves reconnecting to the
            // subscriber; Resume without it, and every mode but Suspend, does nothing. On Suspend
            // the connection is stopped first and ShouldBeConnectAfterSuspend(true) is raised
            // afterwards.
            if (e.Mode == Microsoft.Win32.PowerModes.Resume && HydraConfigurationProvider.Configuration.ReconnectOnWakeUp)
            {
                OnWakeUp?.Invoke(this, new VpnConnectedEventArgs());
                return;
            }

            if (e.Mode != Microsoft.Win32.PowerModes.Suspend)
            {
                return;
            }

            await Disconnect().ConfigureAwait(false);

            ShouldBeConnectAfterSuspend?.Invoke(this, new ShouldBeConnectAfterSuspendEventArgs(true));
        }

        private void ResetCredentials()
        {
            // The next connect that requests a provide fetches it again, and EnsureProtocolType
            // falls back to HydraTcp until then.
            Provides = null;
        }

        private async Task UpdateProvide(VpnNode node, bool isUseCertificate = false)
        {
            // Requests HydraTcp, without a certificate unless asked, and passes the provide-config
            // version the cache holds.
            HydraLogger.Trace($"update provide {provideCounter}");
            provideCounter++;

            var currentProvideConfigVersion = ProvideConfigCache.GetCurrentProvideConfigVersion();

            var provideResponse = await Provide(node, isUseCertificate, ProtocolType.HydraTcp, appVersion, currentProvideConfigVersion).ConfigureAwait(false);

            // A failed provide replaces Provides too, so the caller's IsProvidesResponseNonSuccess
            // sees the failure rather than no provide or an earlier one.
            Provides = provideResponse;

            if (!provideResponse.IsSuccess)
            {
                HydraLogger.Error("Provide failed!");
                return;
            }

            // CurrentServer is replaced only when both user name and country are present, which
            // raises CurrentServerChanged if the pair differs.
            if (!string.IsNullOrEmpty(Provides.UserName) && !string.IsNullOrEmpty(Provides.UserCountry))
            {
                CurrentServer = new CurrentServerInfo(Provides.UserName, Provides.UserCountry);
            }

            // A config whose version differs from the cached one is saved as the new cache; when
            // the versions match, Provides.Config is rebuilt from cached data. Example: the cache
            // holds version v; an answer with v becomes {Version = v, Data = cached data}, while
            // an answer with w is saved.
            if (Provides.Config?.Version != currentProvideConfigVersion)
            {
                ProvideConfigCache.SaveProvideConfig(Provides.Config);
            }
            else
            {
                var currentConfigPatch = ProvideConfigCache.GetCurrentProvideConfig();
                Provides.Config = new global::Backend.UserApi.Model.Provide.Config
                {
                    Version = currentProvideConfigVersion,
                    Data = currentConfigPatch
                };
            }
        }

        private async Task Disconnect()
        {
            // With no connection reported by the service, only Disconnected with error code 2 is
            // raised, and StopVpn and its network-service restart are skipped.
            if (!IsConnected)
            {
                HydraLogger.Trace("VPN is already stopped.");

                InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);
                return;
            }

            await StopVpn().ConfigureAwait(false);
        }

        private ConnectionInfo DisconnectAndReturnConnectionInfo()
        {
            // Called after a failed provide check: raises Disconnected with code 2, clears the
            // connect flag and restarts the network service. A RawResult containing NOT_AUTHORIZED
            // gives TokenRejected; TRAFFIC_EXCEED or a plainly failed request gives
            // ApiRequestFailure. ResponseResult copies Provides.Result.
            HydraLogger.Trace("exception on provide or remote cfg: " + Provides.RawResult);

            InvokeVpnConnectionStateChanged(VpnConnectionState.Disconnected, 2);

            connectStarted = false;

            networkService.StartService();

            return new ConnectionInfo
            {
                ResponseResult = Provides.Result,
                ServiceError = Provides.RawResult?.Contains("NOT_AUTHORIZED") == true
                    ? ServiceError.TokenRejected
                    : ServiceError.ApiRequestFailure
            };
        }

        private bool IsProvidesResponseNonSuccess()
        {
            // Treats the provide response as failed when the request failed or its raw text
            // contains any NonSuccessResponses code anywhere; a match is by substring, so the
            // codes can appear in any field of the raw result. Provides must be non-null here,
            // otherwise this throws.
            return !Provides.IsSuccess || NonSuccessResponses.Any(x => Provides.RawResult.Contains(x));
        }

        private string GetAssemblyVersion()
        {
            // Read once from this assembly's version and reused for every provide request.
            if (string.IsNullOrEmpty(assemblyVersion))
            {
                assemblyVersion = GetType().Assembly.GetName().Version.ToString();
            }

            return assemblyVersion;
        }

        private ProtocolType EnsureProtocolType() => Provides?.ProtocolType ?? ProtocolType.HydraTcp;

        private void EnableReportingInternal(ReportSettings reportSettings)
        {
            // Applies the settings, attaches the three report handlers to the connection service,
            // then starts the send timer.
            reportSender.ApplySettings(reportSettings);

            VpnConnectionService.Connected += SendConnectionStartEvent;
            VpnConnectionService.Disconnected += SendConnectionEndEvent;
            VpnConnectionService.ConnectedFailed += SendConnectionStartFailedEvent;

            reportSender.StartEventSenderTimer();
        }

        private void DisableReportingInternal()
        {
            // Detaches the same three handlers and stops the timer; the settings applied earlier
            // stay on reportSender.
            VpnConnectionService.Connected -= SendConnectionStartEvent;
            VpnConnectionService.Disconnected -= SendConnectionEndEvent;
            VpnConnectionService.ConnectedFailed -= SendConnectionStartFailedEvent;

            reportSender.StopEventSenderTimer();
        }

        private void SendConnectionEndEvent(object sender, VpnDisconnectedEventArgs e)
        {
            // Runs off the event thread. connection_end is always attempted and
            // connection_end_detailed only when the error code is 0; each send has its own try, so
            // a failure in the first does not stop the second.
            Task.Run(async () =>
            {
                try
                {
                    var connectionEndEvent = FillConnectionEndEvent();
                    connectionEndEvent.Error = e.Error.Category.ToString();
                    connectionEndEvent.ErrorCode = e.Error.Code.ToString(CultureInfo.InvariantCulture);
                    await this.reportSender.SendReportAsync(connectionEndEvent, "connection_end").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("Exception during send ConnectionEnd", ex);
                }

                // A non-zero error code ends here, after the basic end report.
                if (e.Error.Code != 0)
                {
                    return;
                }

                try
                {
                    var connectionEndDetailedEvent = FillConnectionEndDetailedEvent();
                    connectionEndDetailedEvent.Error = e.Error.Category.ToString();
                    connectionEndDetailedEvent.ErrorCode = e.Error.Code.ToString(CultureInfo.InvariantCulture);

                    await this.reportSender.SendReportAsync(connectionEndDetailedEvent, "connection_end_detailed").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("Exception during send ConnectionEndDetailed", ex);
                }
            });
        }

        private void SendConnectionStartEvent(object sender, VpnConnectedEventArgs e)
        {
            Task.Run(async () =>
            {
                try
                {
                    // Stopping first fixes ElapsedMilliseconds for Duration; Reset after the send
                    // clears it, and InitConnection's Start begins the next measurement.
                    stopWatch.Stop();

                    var startEvent = FillConnectionStartEvent();
                    startEvent.ServerIp = e.Info?.ConnectedServer?.ToString();
                    await this.reportSender.SendReportAsync(startEvent, "connection_start").ConfigureAwait(false);

                    stopWatch.Reset();
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("Exception during send ConnectionStartEvent", ex);
                }

                // ReSharper disable once MethodSupportsCancellation
                await Task.Delay(3000).ConfigureAwait(false);

                // The detailed report goes out three seconds after the start report, whether or
                // not that one was sent.
                try
                {
                    var startDetailedEvent = FillConnectionStartDetailedEvent(e.Info?.ConnectedServer?.ToString());
                    await this.reportSender.SendReportAsync(startDetailedEvent, "connection_start_detailed").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("Exception during send ConnectionStartDetailed", ex);
                }
            });
        }

        private void SendConnectionStartFailedEvent(object sender, VpnConnectedEventArgs e)
        {
            Task.Run(async () =>
            {
                try
                {
                    // A failed connect sends only the detailed start report, with no stopwatch
                    // duration.
                    var startDetailedEvent = FillConnectionStartDetailedEvent(e.Info?.ConnectedServer?.ToString());
                    await this.reportSender.SendReportAsync(startDetailedEvent, "connection_start_detailed").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("Exception during send ConnectionStartFailedEvent", ex);
                }
            });
        }

        private ConnectionStartEvent FillConnectionStartEvent()
        {
            // Reading Provides.Password throws when no provide is cached; the caller's try block
            // logs that.
            return new ConnectionStartEvent
            {
                AfToken = Provides.Password,
                Catime = this.catime.ToString(CultureInfo.InvariantCulture),
                Epoch = this.catime,
                Duration = this.stopWatch.ElapsedMilliseconds,
                ToCountry = this.CurrentServer?.Country,
                Time = this.catime,
                ServerPort = 443,
                Reason = "ui",
                ClientConnectionConfig = new ClientConnectionConfig
                {
                    SmartVpn = new SmartVpn
                    {
                        BypassApps = HydraConfigurationProvider.Configuration.BypassDomains.Count,
                        BypassDomains = HydraConfigurationProvider.Configuration.BypassDomains.Count,
                        BypassEnabled = false
                    }
                },
                Caid = caid
            };
        }

        private ConnectionStartDetailedEvent FillConnectionStartDetailedEvent(string connectedServer)
        {
            // Runs a fresh availability check for Notes. NetworkAvailability is PassedTestCount
            // divided by 3, rounded to two decimals and formatted with the invariant culture: 2
            // gives 0.67, 3 gives 1.
            var notes = new ConnectionNotes
            {
                NetworkAvailabilityTest = NetworkAvailabilityTester.CheckNetworkAvailability(),
            };
            return new ConnectionStartDetailedEvent
            {
                NetworkAvailability = ((float)Math.Round(decimal.Divide(NetworkAvailabilityTester.PassedTestCount, 3), 2)).ToString(CultureInfo.InvariantCulture),
                Notes = notes,
                AfToken = Provides.Password,
                Catime = this.catime.ToString(CultureInfo.InvariantCulture),
                Epoch = this.catime,
                ToCountry = this.CurrentServer?.Country,
                Time = this.catime,
                ServerPort = 443,
                Reason = "ui",
                ClientConnectionConfig = new ClientConnectionConfig
                {
                    SmartVpn = new SmartVpn
                    {
                        BypassApps = HydraConfigurationProvider.Configuration.BypassDomains.Count,
                        BypassDomains = HydraConfigurationProvider.Configuration.BypassDomains.Count,
                        BypassEnabled = false
                    }
                },
                Caid = caid,
                ServerIp = connectedServer
            };
        }

        private ConnectionEndEvent FillConnectionEndEvent()
        {

            // Duration is the current timestamp minus connectionStarted in GetTimestamp units: a
            // start at 1000 and an end at 61000 give 60000.
            var connectionEndEvent = new ConnectionEndEvent
            {
                AfToken = Provides.Password,
                Catime = this.catime.ToString(CultureInfo.InvariantCulture),
                Epoch = this.catime,
                ToCountry = this.CurrentServer?.Country,
                Time = this.catime,
                ServerIp = CurrentServer?.Ip,
                ServerPort = 443,
                Reason = "ui",
                Caid = caid,
                Duration = (DateTimeOffset.UtcNow.GetTimestamp() - connectionStarted)
            };

            // Traffic is added only when the connection service returns statistics.
            if (Statistics != null)
            {
                connectionEndEvent.Traffic = new Traffic
                {
                    BytesIn = Statistics.BytesReceived,
                    BytesOut = Statistics.BytesSent
                };
            }

            return connectionEndEvent;
        }

        private ConnectionEndDetailedEvent FillConnectionEndDetailedEvent()
        {
            // Same availability figures as the detailed start report, plus the server IP from
            // CurrentServer.
            var notes = new ConnectionNotes
            {
                NetworkAvailabilityTest = NetworkAvailabilityTester.CheckNetworkAvailability(),
            };
            return new ConnectionEndDetailedEvent
            {
                NetworkAvailability = ((float)Math.Round(decimal.Divide(NetworkAvailabilityTester.PassedTestCount, 3), 2)).ToString(CultureInfo.InvariantCulture),
                Notes = notes,
                AfToken = Provides.Password,
                Catime = this.catime.ToString(CultureInfo.InvariantCulture),
                Epoch = this.catime,
                ToCountry = this.CurrentServer?.Country,
                Time = this.catime,
                ServerIp = CurrentServer?.Ip,
                ServerPort = 443,
                Reason = "ui",
                Caid = caid
            };
        }
    }
}
