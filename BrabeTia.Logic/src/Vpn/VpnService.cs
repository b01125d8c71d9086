using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Backend.UserApi.Model.Enums;
using BrabeTia.FirebaseAuthentication;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Configuration;
using BrabeTia.Logic.Exception;
using BrabeTia.Logic.Helper;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Networks;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Response;
using ServiceError = Hydra.Sdk.Windows.Enum.ServiceError;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Provider;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows;
using Hydra.Sdk.Windows.Exceptions;
using Hydra.Sdk.Windows.Misc;
using NLog;

namespace BrabeTia.Logic.Vpn
{
    /// <summary>
    /// Provides functionality for VPN management
    /// </summary>
    public class VpnService : IVpnService, INetworkState
    {
        /// <summary>
        /// Wraps the Hydra SDK: signs users in, gathers carrier access tokens, fetches countries
        /// per carrier and turns SDK events into connection state.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHydraSdk hydraSdk;
        private readonly IVpnCountriesStorage vpnCountriesStorage;
        private readonly IVpnTrafficMediator vpnTrafficMediator;
        private readonly IAuthenticationService authenticationService;
        private readonly IErrorProvider errorProvider;
        private readonly ICarrierAccessTokensProvider accessTokensProvider;
        private readonly ILastConnectedCountryProvider lastConnectedCountryProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="VpnService"/> class.
        /// </summary>
        /// <param name="hydraSdk">VPN client</param>
        /// <param name="vpnStateMediator">The Vpn state.</param>
        /// <param name="vpnTrafficMediator">The Vpn traffic.</param>
        /// <param name="vpnCountriesStorage">Vpn countries storage.</param>
        /// <param name="networkState">State of the network connection.</param>
        public VpnService(IHydraSdk hydraSdk, IVpnStateMediator vpnStateMediator,
            IVpnTrafficMediator vpnTrafficMediator, IVpnCountriesStorage vpnCountriesStorage,
            INetworkState networkState, ICarrierAccessTokensProvider accessTokensProvider,
            IAuthenticationService authenticationService, IErrorProvider errorProvider,
            ILastConnectedCountryProvider lastConnectedCountryProvider)
        {
            this.hydraSdk = hydraSdk;
            VpnStateMediator = vpnStateMediator;
            this.vpnTrafficMediator = vpnTrafficMediator;
            this.vpnCountriesStorage = vpnCountriesStorage;
            this.authenticationService = authenticationService;
            this.errorProvider = errorProvider;
            this.lastConnectedCountryProvider = lastConnectedCountryProvider;
            NetworkState = networkState;
            this.accessTokensProvider = accessTokensProvider;
            this.hydraSdk.StatisticsChanged += HydraSdkOnStatisticsChanged;
            this.hydraSdk.ConnectedChanged += HydraSdkOnConnectedChanged;
            hydraSdk.CurrentServerChanged += HydraSdkOnCurrentServerChanged;
            hydraSdk.Disconnected += HydraSdkDisconnected;
            hydraSdk.OnWakeUp += HydraSdkOnWakeUp;

            // Network events come from the injected state object, and this class re-raises them
            // through its own NetworkChangedEvent.
            NetworkState.NetworkChangedEvent += HandleNetworkChange;
        }

        /// <summary>
        /// On wake up event
        /// </summary>
        public event EventHandler OnWakeup;

        /// <summary>
        /// Occurs when [on countries received].
        /// </summary>
        public event EventHandler<EventArgs<List<VpnServerCountry>>> CountriesReceivedEvent;

        /// <summary>
        /// Occurs when [on network change event].
        /// </summary>
        public event EventHandler<EventArgs<bool>> NetworkChangedEvent;

        /// <summary>
        /// Occurs when hydra sdk changes the current server.
        /// </summary>
        public event EventHandler<VpnCurrentServerChangedEventArgs> CurrentServerChanged;

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool Connected { get { return NetworkState.Connected; } }

        public bool AwaitingNetwork { get; protected set; }

        /// <summary>
        /// Gets the property that provides status the VPN client.
        /// </summary>
        protected IVpnStateMediator VpnStateMediator { get; }

        protected INetworkState NetworkState { get; }

        public void SaveTapInterface()
        {
            NetworkState.SaveTapInterface();
        }

        public string GetDefaultNetworkName()
        {
            return NetworkState.GetDefaultNetworkName();
        }

        public void SaveCurrentInterfaceName()
        {
            NetworkState.SaveCurrentInterfaceName();
        }

        /// <summary>
        /// Performs connection to VPN.
        /// </summary>
        /// <param name="targetCountry">The VPN service connection country target.</param>
        public virtual async Task<ServiceError?> Connect(VpnServerCountry targetCountry)
        {
            // Being already connected is reported as ServerNotFound, not as success, and the state
            // is left unchanged.
            if (hydraSdk.IsConnected)
            {
                Logger.Warn("Connection attempt when hydra is already connected");
                return ServiceError.ServerNotFound;
            }

            // Connecting is set before the SDK call; Connected or Disconnected comes later from
            // the SDK events.
            VpnStateMediator.CurrentConnectionState = VpnConnectionState.Connecting;

            try
            {
                var connectionInfo = await hydraSdk.StartVpn(targetCountry.Country, false);
                if (connectionInfo != null && connectionInfo.ServiceError == null)
                {
                    // A country is stored as last connected only when the result has no error.
                    lastConnectedCountryProvider.SaveCountry(targetCountry);
                }

                // A null result from the SDK counts as ServerNotFound; otherwise the SDK error,
                // which may be null, is returned.
                return connectionInfo == null ? ServiceError.ServerNotFound : connectionInfo.ServiceError;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
                // Any exception while starting is reported as NotLogged, and the attempt has ended.
                VpnStateMediator.CurrentConnectionState = VpnConnectionState.Disconnected;
                return ServiceError.NotLogged;
            }
        }

        /// <summary>
        /// Performs disconnect from VPN.
        /// </summary>
        public virtual async Task Disconnect()
        {
            Logger.Trace("Going to disconnect VPN");

            // Disconnecting is allowed only from the Connected or Disconnecting state; any other
            // state just logs a warning and returns.
            if (VpnStateMediator.CurrentConnectionState != VpnConnectionState.Connected && VpnStateMediator.CurrentConnectionState != VpnConnectionState.Disconnecting)
            {
                Logger.Warn($"Disconnect attempt from VPN state ${VpnStateMediator.CurrentConnectionState}");
                return;
            }

            if (!hydraSdk.IsConnected)
            {
                Logger.Warn("Disconnect attempt when hydra is not connected");
                return;
            }

            await SafeInvoke(async () =>
            {
                await hydraSdk.StopVpn();
            });
        }

        public async Task<ServiceError?> Reconnect(VpnServerCountry targetCountry)
        {
            Logger.Trace("Going to reconnect VPN");
            await Disconnect();
            // The 1.5 second pause leaves time for the stop to finish before the connected check
            // in Connect.
            await Task.Delay(1500);
            return await Connect(targetCountry);
        }

        /// <summary>
        /// Logs to VPN server and saves the obtained carrier access tokens.
        /// </summary>
        /// <param name="email">The e-mail.</param>
        /// <param name="password">The password.</param>
        /// <returns>If obtained at least one access token then return true, otherwise false.</returns>
        public async Task<bool> LogOn(string email, string password)
        {
            var firebaseResponsesErrors = new List<string>();
            var errorsCounter = 0;

            foreach (FirebaseApplicationConfigurationElement application in FirebaseConfiguration.FirebaseConfig.FirebaseApplications)
            {
                var firebaseResponse = await authenticationService.LogOn(email, password, application.Key, errorProvider);
                if (!firebaseResponse.IsSuccess)
                {
                    errorsCounter++;
                    // The same message from several projects is kept only once.
                    var firebaseError = firebaseResponse.ErrorMessage + Environment.NewLine;

                    if (!firebaseResponsesErrors.Contains(firebaseError))
                    {
                        firebaseResponsesErrors.Add(firebaseError);
                    }
                    continue;
                }

                var firebaseLocalId = await FirebaseHelper.GetUserLocalId(firebaseResponse.AccessToken, application.Key);
                if (firebaseLocalId == null)
                {
                    // A project whose user id cannot be read is skipped and not counted as an
                    // error, so the final throw does not happen.
                    continue;
                }

                var projects = await FirebaseHelper.GetProjects(firebaseResponse.AccessToken, firebaseLocalId, application.StorageBucket);

                var authMethod = AuthMethod.Firebase(firebaseResponse.AccessToken);

                await SaveCarriersAccessTokens(projects, authMethod);

                // This counts every stored token, including ones from earlier sign-ins, so old
                // tokens can end the loop with true; no collection stored yet counts as none.
                if (accessTokensProvider.CarrierAccessTokens?.Count > 0)
                {
                    return true;
                }
            }

            // The throw happens only when every project failed to authenticate; if there are no
            // projects, 0 equals 0 and Last throws on the empty list.
            if (errorsCounter == FirebaseConfiguration.FirebaseConfig.FirebaseApplications.Count)
            {
                throw new BusinessLayerException(firebaseResponsesErrors.Last());
            }

            return false;
        }

        /// <summary>
        /// Logs to VPN anonymously.
        /// </summary>
        public async Task<bool> LogOn()
        {
            var response = await hydraSdk.Login(AuthMethod.Anonymous());

            if (!response.IsSuccess)
            {
                return false;
            }

            // The anonymous token is stored under the carrier id from the SDK settings and
            // replaces an older token for the same carrier.
            var accessTokens = accessTokensProvider.CarrierAccessTokens ?? new ListDictionary();
            var configurationProvider = HydraIoc.Container.Resolve<IBackendConfigurationProvider>();


            if (!accessTokens.Contains(configurationProvider.CarrierId))
            {
                accessTokens.Add(configurationProvider.CarrierId, response.AccessToken);
            }
            else
            {
                accessTokens[configurationProvider.CarrierId] = response.AccessToken;
            }

            accessTokensProvider.CarrierAccessTokens = accessTokens;

            return true;
        }

        /// <summary>
        /// Logs off VPN if it is still logged.
        /// </summary>
        public async Task LogOffIfNecessary()
        {
            if (hydraSdk.IsLoggedIn)
            {
                await hydraSdk.Logout();
            }
        }

        /// <summary>
        /// Fetching details of multiple carriers countries asynchronously.
        /// </summary>
        public async Task FetchCountries()
        {
            // Every carrier fetch shares the SDK and this one list, so the list is cleared first
            // and then filled by each task.
            vpnCountriesStorage.Countries.Clear();
            var countriesTasks = new List<Task>(accessTokensProvider.CarrierAccessTokens.Count);

            // Fetches are started one after another, and each sets the SDK carrier and token
            // before its request; the requests then run at the same time against one SDK instance.
            foreach (string carrier in accessTokensProvider.CarrierAccessTokens.Keys)
            {
                var accessToken = (string) accessTokensProvider.CarrierAccessTokens[carrier];
                countriesTasks.Add(FetchCountries(carrier, accessToken));
            }

            await Task.WhenAll(countriesTasks);

            var countries = new List<VpnServerCountry>();

            // Rebuilds the list grouped in token-key order, so countries from a carrier not in the
            // token collection are dropped.
            foreach (var carrier in accessTokensProvider.CarrierAccessTokens.Keys)
            {
                var carrierCountries = vpnCountriesStorage.Countries.Where(x => x.CarrierId == (string)carrier);
                countries.AddRange(carrierCountries);
            }

            vpnCountriesStorage.Countries = countries;

            CountriesReceivedEvent?.Invoke(this, new EventArgs<List<VpnServerCountry>>(vpnCountriesStorage.Countries));
        }

        /// <summary>
        /// Handles the network changed state: calls reconnection on the setted VPN service network change.
        /// </summary>
        /// <param name="sender">The object reference.</param>
        /// <param name="args">The args containing network state.</param>
        protected virtual async void HandleNetworkChange(object sender, EventArgs<bool> args)
        {
            // The event is raised on a thread-pool thread, so subscribers must marshal UI work
            // themselves.
            await Task.Run(() => { OnNetworkChangedEvent(args.Data); });
        }

        protected virtual void OnNetworkChangedEvent(bool connected)
        {
            NetworkChangedEvent?.Invoke(this, new EventArgs<bool>(connected));
        }

        /// <summary>
        /// Fetches the countries.
        /// </summary>
        /// <param name="carrier">The carrier.</param>
        /// <param name="accessToken">The access token.</param>
        Task FetchCountries(string carrier, string accessToken)
        {
            // An empty carrier keeps the SDK's current carrier, and its response replaces the
            // whole list instead of being added to it.
            if (!string.IsNullOrEmpty(carrier))
            {
                hydraSdk.UpdateCarrierId(carrier);
            }

            hydraSdk.SetVpnAccessToken(accessToken);
            var task = SafeInvoke(async () =>
            {
                var countriesResponse = await hydraSdk.GetCountries().ConfigureAwait(false);

                if (countriesResponse.IsSuccess && countriesResponse.Result == ResponseResult.Ok)
                {
                    Logger.Trace($"Fetched {countriesResponse.VpnCountries.Count} countries");

                    var countries = countriesResponse.VpnCountries;

                    if (string.IsNullOrEmpty(carrier))
                    {
                        vpnCountriesStorage.Countries = countries;
                    }
                    else
                    {
                        // Copies are tagged with the carrier id so the regrouping in
                        // FetchCountries can find them. The carriers' fetches end on pool threads
                        // at the same time, so they add to the shared list one at a time.
                        lock (vpnCountriesStorage.Countries)
                        {
                            vpnCountriesStorage.Countries.AddRange(countries.Select(x => new VpnServerCountry
                            {
                                CarrierId = carrier,
                                Country = x.Country,
                                Servers = x.Servers
                            }));
                        }
                    }
                }
            });

            // This call's result is discarded, so it does not change how the returned task is
            // awaited.
            task.ConfigureAwait(false);

            return task;
        }

        /// <summary>
        /// Saves carriers access tokens.
        /// </summary>
        /// <param name="projects">The projects.</param>
        /// <param name="authMethod">The authentication method.</param>
        async Task SaveCarriersAccessTokens(IEnumerable<string> projects, AuthMethod authMethod)
        {
            // Signs in to each project with the same identity token; a failed or thrown login
            // skips that project, and a success adds or replaces its token.
            foreach (var project in projects)
            {
                // The SDK carrier stays set to the last project after the loop.
                hydraSdk.UpdateCarrierId(project);

                PostLoginResponse loginResponse = null;

                try
                {
                    loginResponse = await hydraSdk.Login(authMethod);
                }
                catch (BackendApiException ex)
                {
                    Logger.Error(ex);
                }

                if (loginResponse == null)
                {
                    continue;
                }

                var tokensDictionary = accessTokensProvider.CarrierAccessTokens;

                if (loginResponse.IsSuccess)
                {
                    tokensDictionary = accessTokensProvider.CarrierAccessTokens ?? new ListDictionary();

                    if (!tokensDictionary.Contains(project))
                    {
                        tokensDictionary.Add(project, loginResponse.AccessToken);
                    }
                    else
                    {
                        tokensDictionary[project] = loginResponse.AccessToken;
                    }

                    accessTokensProvider.CarrierAccessTokens = tokensDictionary;
                }
            }
        }

        #region Hydra Event handlers

        /// <summary>
        /// Handles the HYDRA connection state changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="vpnConnectedChangedEventArgs">The newly received hydra connection state.</param>
        void HydraSdkOnConnectedChanged(object sender, VpnConnectedChangedEventArgs vpnConnectedChangedEventArgs)
        {
            var connected = vpnConnectedChangedEventArgs.Connected;

            if (connected)
            {
                // Remembers the tunnel interface as soon as the SDK reports a connection.
                NetworkState.SaveTapInterface();
            }

            VpnStateMediator.CurrentConnectionState = connected ? VpnConnectionState.Connected : VpnConnectionState.Disconnected;
        }

        /// <summary>
        /// Handles the HYDRA statistics.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="vpnStatisticsChangedEventArgs">The VPN statistics event arguments.</param>
        void HydraSdkOnStatisticsChanged(object sender, VpnStatisticsChangedEventArgs vpnStatisticsChangedEventArgs)
        {
            var statistics = vpnStatisticsChangedEventArgs.Data;
            vpnTrafficMediator.CurrentTraffic = new VpnTraffic(statistics.BytesReceived, statistics.BytesSent);
        }

        void HydraSdkOnCurrentServerChanged(object sender, VpnCurrentServerChangedEventArgs args)
        {
            CurrentServerChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Only HydraException is caught and passed to the state mediator; any other exception
        /// reaches the caller.
        /// </summary>
        async Task SafeInvoke(Func<Task> function)
        {
            try
            {
                await function.Invoke();
            }
            catch (HydraException ex)
            {
                Logger.Error($"Hydra exception of type {ex.GetType()} occured");
                VpnStateMediator.OnError(ex);
            }
        }

        private void HydraSdkOnWakeUp(object sender, VpnConnectedEventArgs e)
        {
            // Raised with null event args.
            OnWakeup?.Invoke(this, null);
        }

        private void HydraSdkDisconnected(object sender, VpnDisconnectedEventArgs e)
        {
            // Any SDK disconnect, whether asked for or not, sets the state to Disconnected.
            VpnStateMediator.CurrentConnectionState = VpnConnectionState.Disconnected;
        }

        #endregion Hydra Event handlers
    }
}
