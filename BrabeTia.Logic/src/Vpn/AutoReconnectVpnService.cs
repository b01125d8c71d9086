using System.Threading.Tasks;
using BrabeTia.FirebaseAuthentication;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Vpn.Constants;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Helpers;
using BrabeTia.Logic.Vpn.Networks;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;
using Hydra.Sdk.Backend.Misc;
using ServiceError = Hydra.Sdk.Windows.Enum.ServiceError;
using Hydra.Sdk.Windows;
using Hydra.Sdk.Windows.Misc;

namespace BrabeTia.Logic.Vpn
{
    /// <summary>
    /// HYDRA connection that supports reconnection on network state change.
    /// </summary>
    public class AutoReconnectVpnService : VpnService
    {
        /// <summary>
        /// Decides whether reconnecting should happen after a network change and reports each
        /// attempt to subscribers.
        /// </summary>
        private readonly IAutoConnection autoConnection;
        private VpnServerCountry country;
        /// <summary>
        /// Set while a reconnect is running, so repeated network events do not start overlapping
        /// attempts.
        /// </summary>
        private bool connectRequested;
        /// <summary>
        /// Starts from the current network state, so the first event reconnects only when the
        /// network was down and then comes back.
        /// </summary>
        private bool recentConnectionState;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoReconnectVpnService"/> class.
        /// </summary>
        /// <param name="hydraSdk">The HYDRA SDK.</param>
        /// <param name="vpnStateMediator">The Vpn state.</param>
        /// <param name="vpnTrafficMediator">The Vpn traffic.</param>
        /// <param name="vpnCountriesStorage">Vpn countries storage.</param>
        /// <param name="networkState">State of the network connection.</param>
        /// <param name="autoConnection">manages whether auto connection should occur.</param>
        public AutoReconnectVpnService(
            IHydraSdk hydraSdk, IVpnStateMediator vpnStateMediator, IVpnTrafficMediator vpnTrafficMediator,
            IVpnCountriesStorage vpnCountriesStorage, INetworkState networkState, ICarrierAccessTokensProvider accessTokensProvider,
            IAuthenticationService authenticationService, IErrorProvider errorProvider, IAutoConnection autoConnection, ILastConnectedCountryProvider lastConnectedCountryProvider)
            : base(hydraSdk, vpnStateMediator, vpnTrafficMediator, vpnCountriesStorage, networkState,
                   accessTokensProvider, authenticationService, errorProvider, lastConnectedCountryProvider)
        {
            this.autoConnection = autoConnection;
            connectRequested = false;
            recentConnectionState = NetworkState.Connected;
        }

        /// <summary>
        /// Creates the HYDRA tunnel and optionally connects to VPN server.
        /// </summary>
        /// <param name="targetCountry">The VPN service target traget.</param>
        public override Task<ServiceError?> Connect(VpnServerCountry targetCountry)
        {
            // Remembers the target country so a later automatic reconnect goes back to the same
            // country.
            country = targetCountry;
            return base.Connect(targetCountry);
        }

        /// <summary>
        /// Handles the network changed state: calls reconnection on the setted VPN service network change.
        /// </summary>
        /// <param name="sender">The object reference.</param>
        /// <param name="args">The args containing network state.</param>
        protected override async void HandleNetworkChange(object sender, EventArgs<bool> args)
        {
            // Subscribers are told of every change, including ones that do not lead to a
            // reconnect.
            OnNetworkChangedEvent(args.Data);

            // A reconnect runs only on a down-to-up transition with no attempt in progress; every
            // other event just records the new state.
            if (!args.Data || connectRequested || recentConnectionState)
            {
                recentConnectionState = args.Data;
                return;
            }

            // The network is up again, so a later up event does not reconnect once more.
            recentConnectionState = true;

            // Handlers run async void, so any exception from RequestConnect escapes to the
            // synchronization context instead of being returned; the attempt has ended all the same.
            connectRequested = true;
            try
            {
                await RequestConnect();
            }
            finally
            {
                connectRequested = false;
            }
        }

        private async Task RequestConnect()
        {
            if (VpnStateMediator.CurrentConnectionState == VpnConnectionState.Connected)
            {
                // An active tunnel is torn down first, since Connect refuses to start while the
                // SDK reports a connection.
                await Disconnect();
            }

            // Waits 3 seconds for the new network to settle, then checks again that the network is
            // still up.
            await Task.Delay(Timeouts.AutomaticConnectDelay);

            var current = NetworkState.Connected;

            if (current && autoConnection.ShouldConnectAutomatically())
            {
                autoConnection.RaiseTryingConnect(true);
                // Uses the last country passed to Connect, which is null if Connect was never
                // called.
                await Connect(country);
            }
            else if(current)
            {
                autoConnection.RaiseTryingConnect(false);
            }
        }
    }
}
