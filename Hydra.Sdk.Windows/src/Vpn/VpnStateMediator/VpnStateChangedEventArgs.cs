using System;

namespace Hydra.Sdk.Windows.Vpn.VpnStateMediator
{
    /// <summary>
    /// Represents information about new VPN state
    /// </summary>
    internal class VpnStateChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VpnStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        public VpnStateChangedEventArgs(VpnState state)
        {
            // State is fixed at construction so every handler of one change sees the same value.
            State = state;
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        public VpnState State { get; }
    }
}
