/*
 * Event data carrying the new VPN connection state. It is immutable and can only be created inside
 * this assembly.
 */
using System;

namespace Hydra.Sdk.Windows.Misc
{
    public class VpnConnectedChangedEventArgs : System.EventArgs
    {
        internal VpnConnectedChangedEventArgs(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
