/*
 * VPN session event hub: each On method takes the same payload as the event of the matching name,
 * IVpnConnectionInfo for the session events and none for broken or failed connections.
 * IsTrafficDiverted sits beside its bool change event.
 */
using System;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Vpn
{
    internal interface IVpnSessionEvents
    {
        event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionStarted;
        event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionRestarted;
        event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionEnded;
        event EventHandler ConnectionBroken;
        event EventHandler FailedToConnect;
        event ValueEventHandler<bool> IsTrafficDivertedChanged;

        bool IsTrafficDiverted { get; }

        void OnSessionStarted(IVpnConnectionInfo connectionInfo);
        void OnSessionRestarted(IVpnConnectionInfo connectionInfo);
        void OnSessionEnded(IVpnConnectionInfo connectionInfo);
        void OnConnectionBroken();
        void OnFailedToConnect();
    }
}
