/*
 * Central point for VPN connection state. It holds the current state and exposes events for state
 * changes, Hydra errors and reconnect requests. OnError and OnReconnectRequired are the methods
 * for reporting the latter two.
 */
using BrabeTia.Logic.Common;
using Hydra.Sdk.Windows.Exceptions;
using System;

namespace BrabeTia.Logic.Vpn.VpnState
{
    public interface IVpnStateMediator
    {
        event EventHandler<EventArgs<VpnConnectionState>> ConnectionStateChanged;

        event EventHandler<EventArgs<HydraException>> ErrorOccurred;

        event EventHandler<EventArgs> ReconnectRequired;

        VpnConnectionState CurrentConnectionState { get; set; }

        void OnError(HydraException exception);

        void OnReconnectRequired();
    }
}
