using System;
using Hydra.Sdk.Windows.Logger;

namespace Hydra.Sdk.Windows.Vpn.VpnStateMediator
{
    /// <summary>
    /// Notifies client about VPN connection state change
    /// </summary>
    internal class VpnMediator
    {
        public event EventHandler<VpnStateChangedEventArgs> VpnStateChanged;

        /// <summary>
        /// Called when [VPN state changed].
        /// </summary>
        /// <param name="state">The state.</param>
        public void OnVpnStateChanged(VpnState state)
        {
            HydraLogger.Trace($"VPN state changed, new state: {state}");
            // The handler list is read once, so a subscriber removed concurrently cannot cause a
            // null call. Handlers run on the caller's thread.
            VpnStateChanged?.Invoke(this, new VpnStateChangedEventArgs(state));
        }
    }
}
