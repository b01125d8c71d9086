using System;
using System.Threading.Tasks;
using Backend.UserApi.Responses;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows.Misc;

namespace Hydra.Sdk.Windows
{
    /// <summary>
    /// The SDK as the application uses it: sign-in, countries and one VPN connection, for the
    /// carrier and access token last set.
    /// </summary>
    public interface IHydraSdk
    {
        event EventHandler<VpnStatisticsChangedEventArgs> StatisticsChanged;

        event EventHandler<VpnConnectedChangedEventArgs> ConnectedChanged;

        event EventHandler<VpnCurrentServerChangedEventArgs> CurrentServerChanged;

        /// <summary>
        /// Raised when the tunnel ends, and when a connect attempt fails.
        /// </summary>
        event EventHandler<VpnDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Raised when the system resumes, if the configuration asks to reconnect on wake up.
        /// </summary>
        event EventHandler<VpnConnectedEventArgs> OnWakeUp;

        bool IsConnected { get; }

        /// <summary>
        /// True while an access token is set.
        /// </summary>
        bool IsLoggedIn { get; }

        Task<LoginResponse> Login(AuthMethod authMethod);

        Task Logout();

        void UpdateCarrierId(string carrierId);

        void SetVpnAccessToken(string accessToken);

        Task<NodesResponse> GetCountries();

        Task<ConnectionInfo> StartVpn(string country, bool enableHydraLogs);

        Task StopVpn();
    }
}
