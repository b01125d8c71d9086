/*
 * Disconnect event data whose Error is fixed at construction. Every raiser shown passes a new
 * VpnError, sometimes with only default values.
 */
using System;
using Hydra.Sdk.Vpn2.Service.ErrorHandling;

namespace Hydra.Sdk.Vpn2.Service.EventsHandling
{
    public class VpnDisconnectedEventArgs : EventArgs
    {
        public VpnDisconnectedEventArgs(VpnError error)
        {
            Error = error;
        }
        public VpnError Error { get; }
    }
}
