using System;
using System.Threading.Tasks;
using Hydra.Sdk.Vpn2.Service.EventsHandling;

namespace Hydra.Sdk.Vpn2.Service
{
    /// <summary>
    /// Common contract for VPN clients: connect, disconnect, and events for connection state and
    /// traffic statistics.
    /// </summary>
    public interface IVpnClient
    {
        /// <summary>
        /// Raised when traffic statistics for the current connection change.
        /// </summary>
        event EventHandler<VpnStatisticsChangedEventArgs> StatisticsChanged;
        
        event EventHandler<VpnConnectedEventArgs> Connected; 
        
        event EventHandler<VpnDisconnectedEventArgs> Disconnected;
        
        /// <summary>
        /// Raised when the server of the active connection changes.
        /// </summary>
        event EventHandler<VpnConnectedServerEventArgs> ConnectedServerChanged;
        
        /// <summary>
        /// Determines whether the instance is connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the statistics for current conenction
        /// </summary>
        VpnStatistics Statistics { get; }

        /// <summary>
        /// Tries to connect to a desired destination
        /// </summary>
        /// <param name="destination"> The destination to connect to </param>
        /// <returns>The connection info</returns>
        Task<ConnectionInfo> Connect(string destination);

        /// <summary>
        /// Disconnects from currently connected destination
        /// </summary>
        Task Disconnect();
    }
}
