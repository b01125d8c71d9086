/*
 * Keeps the current VPN connection state and relays errors and reconnect requests to subscribers
 * as events.
 */
using System;
using BrabeTia.Logic.Common;
using Hydra.Sdk.Windows.Exceptions;

namespace BrabeTia.Logic.Vpn.VpnState
{
    public class DefaultVpnStateMediator : IVpnStateMediator
    {
        public event EventHandler<EventArgs<VpnConnectionState>> ConnectionStateChanged;
        public event EventHandler<EventArgs<HydraException>> ErrorOccurred;
        public event EventHandler<EventArgs> ReconnectRequired;

        private VpnConnectionState currentConnectionState;

        public VpnConnectionState CurrentConnectionState
        {
            get => currentConnectionState;
            set
            {
                // Assigning the same state again raises nothing, so handlers fire once per
                // transition, for example Connected to Disconnecting.
                if (currentConnectionState == value)
                    return;
                currentConnectionState = value;
                ConnectionStateChanged?.Invoke(this, new EventArgs<VpnConnectionState>(value));
            }
        }

        /// <summary>
        /// Both methods only raise events and keep no record of errors or requests.
        /// </summary>
        public void OnError(HydraException exception) => ErrorOccurred?.Invoke(this, new EventArgs<HydraException>(exception));
        public void OnReconnectRequired() => ReconnectRequired?.Invoke(this, EventArgs.Empty);
    }
}
