using BrabeTia.Logic.Common;
using System;

namespace BrabeTia.Logic.Vpn.Networks
{
    public interface INetworkState
    {
        /// <summary>
        /// The bool argument carries the new network state.
        /// </summary>
        event EventHandler<EventArgs<bool>> NetworkChangedEvent;

        bool Connected { get; }

        /// <summary>
        /// Stores information about network adapter used to connect to VPN.
        /// (we need this to restore network link if we had to drop the connection to VPN)
        /// </summary>
        void SaveTapInterface();

        /// <summary>
        /// Name of the network currently used by default.
        /// </summary>
        string GetDefaultNetworkName();

        /// <summary>
        /// Keep alongside SaveTapInterface so the link can be restored after the tunnel drops.
        /// </summary>
        void SaveCurrentInterfaceName();
    }
}
