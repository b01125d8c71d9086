/*
 * Tracks which network adapters and server endpoint are in use, switching between the values
 * reported by the VPN session and an outside-tunnel default. Initialize subscribes to the session
 * events and sets the outside-tunnel state; Dispose removes the same four handlers. A session
 * start or restart copies the adapters and endpoint from the connection info. An ended session or
 * broken connection resets to the primary adapter, no tunnel adapter and the undefined endpoint.
 * Each update raises InfoChanged once, after all three properties are set.
 */
#region Using Directives

using System;
using System.Net;

using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Networking.Vpn;

#endregion

namespace WindowsService.Foundation.Vpn.Networking
{
    internal sealed class NetworkAdapterInfoService : INetworkAdapterInfoService, IDisposable
    {
        /// <summary>
        /// Loopback with port 0 marks that no VPN server endpoint is known.
        /// </summary>
        private static readonly IPEndPoint UndefinedEndPoint = new IPEndPoint(IPAddress.Loopback, 0);

        private readonly IVpnSessionEvents vpnSessionEvents;

        public NetworkAdapterInfoService(IVpnSessionEvents vpnSessionEvents)
        {
            this.vpnSessionEvents = vpnSessionEvents;
            // Until Initialize runs, the adapter indexes keep their default values and only the
            // endpoint is set.
            this.ServerEndPoint = UndefinedEndPoint;
        }

        public event EventHandler? InfoChanged;

        public NetworkInterfaceIndex PrimaryAdapterInterfaceIndex { get; private set; }

        public NetworkInterfaceIndex TunnelAdapterInterfaceIndex { get; private set; }

        public IPEndPoint ServerEndPoint { get; private set; }

        public void Dispose()
        {
            this.vpnSessionEvents.SessionStarted -= this.HandleVpnConnected;
            this.vpnSessionEvents.SessionRestarted -= this.HandleVpnConnected;
            this.vpnSessionEvents.SessionEnded -= this.HandleVpnDisconnected;
            this.vpnSessionEvents.ConnectionBroken -= this.HandleVpnConnectionBroken;
        }

        public void Initialize()
        {
            this.vpnSessionEvents.SessionStarted += this.HandleVpnConnected;
            this.vpnSessionEvents.SessionRestarted += this.HandleVpnConnected;
            this.vpnSessionEvents.SessionEnded += this.HandleVpnDisconnected;
            this.vpnSessionEvents.ConnectionBroken += this.HandleVpnConnectionBroken;
            this.UpdateOutsideTunnel();
        }

        private void HandleVpnConnected(object? sender, ValueEventArgs<IVpnConnectionInfo> e)
        {
            this.PrimaryAdapterInterfaceIndex = e.Value.PrimaryNetworkAdapterId;
            this.TunnelAdapterInterfaceIndex = e.Value.VirtualNetworkAdapterId;
            this.ServerEndPoint = e.Value.ServerEndPoint;
            this.InfoChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleVpnDisconnected(object? sender, ValueEventArgs<IVpnConnectionInfo> e)
        {
            this.UpdateOutsideTunnel();
        }

        private void HandleVpnConnectionBroken(object? sender, EventArgs e)
        {
            this.UpdateOutsideTunnel();
        }

        private void UpdateOutsideTunnel()
        {
            // Falls back to the loopback index when no primary interface can be found.
            this.PrimaryAdapterInterfaceIndex = NetworkExtension.TryGetPrimaryNetworkInterfaceIndex(out NetworkInterfaceIndex index)
                ? index
                : NetworkInterfaceIndex.Loopback;

            this.TunnelAdapterInterfaceIndex = NetworkInterfaceIndex.Unknown;
            this.ServerEndPoint = UndefinedEndPoint;
            this.InfoChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
