/*
 * Shares the current VPN traffic figures and announces changes through TrafficChanged.
 */
using BrabeTia.Logic.Common;
using System;

namespace BrabeTia.Logic.Vpn.Traffic
{
    public interface IVpnTrafficMediator
    {
        event EventHandler<EventArgs<VpnTraffic>> TrafficChanged;

        VpnTraffic CurrentTraffic { get; set; }
    }
}
