/*
 * Relays the VPN session lifecycle to subscribers and keeps a single flag saying whether traffic
 * is currently diverted into the tunnel. Callers report changes through the On... methods. Each
 * method raises the matching event and updates the flag, and the flag raises
 * IsTrafficDivertedChanged only when its value actually changes.
 */
#region Using Directives

using System;

using WindowsService.Foundation.Common;

#endregion

namespace WindowsService.Foundation.Vpn.Networking
{
    internal sealed class TunnelStateManager : IVpnSessionEvents
    {
        private bool isTrafficDiverted;

        public event ValueEventHandler<bool>? IsTrafficDivertedChanged;

        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>>? SessionStarted;

        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>>? SessionRestarted;

        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>>? SessionEnded;

        public event EventHandler? ConnectionBroken;

        public event EventHandler? FailedToConnect;

        /// <summary>
        /// Repeated sets with the same value raise nothing, so a restart after a start does not
        /// raise IsTrafficDivertedChanged again.
        /// </summary>
        public bool IsTrafficDiverted
        {
            get => this.isTrafficDiverted;
            private set
            {
                if (value != this.isTrafficDiverted)
                {
                    this.isTrafficDiverted = value;
                    this.IsTrafficDivertedChanged?.Invoke(this, new ValueEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Subscribers see SessionStarted while IsTrafficDiverted still holds its previous value;
        /// the change event follows.
        /// </summary>
        public void OnSessionStarted(IVpnConnectionInfo connectionInfo)
        {
            this.SessionStarted?.SafeInvoke(this, new ValueEventArgs<IVpnConnectionInfo>(connectionInfo));
            this.IsTrafficDiverted = true;
        }

        public void OnSessionRestarted(IVpnConnectionInfo connectionInfo)
        {
            this.SessionRestarted?.SafeInvoke(this, new ValueEventArgs<IVpnConnectionInfo>(connectionInfo));
            this.IsTrafficDiverted = true;
        }

        public void OnSessionEnded(IVpnConnectionInfo connectionInfo)
        {
            this.SessionEnded?.SafeInvoke(this, new ValueEventArgs<IVpnConnectionInfo>(connectionInfo));
            this.IsTrafficDiverted = false;
        }

        /// <summary>
        /// Here the order is reversed: the flag drops to false and its change event fires before
        /// ConnectionBroken is raised.
        /// </summary>
        public void OnConnectionBroken()
        {
            this.IsTrafficDiverted = false;
            this.ConnectionBroken?.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Leaves IsTrafficDiverted unchanged.
        /// </summary>
        public void OnFailedToConnect()
        {
            this.FailedToConnect?.SafeInvoke(this, EventArgs.Empty);
        }
    }
}
