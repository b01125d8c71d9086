/*
 * Holds the latest VPN traffic figures and raises TrafficChanged only when a newly assigned value
 * differs from the current one by Equals.
 */
using System;
using BrabeTia.Logic.Common;

namespace BrabeTia.Logic.Vpn.Traffic
{
    public class DefaultVpnTrafficMediator : IVpnTrafficMediator
    {
        public event EventHandler<EventArgs<VpnTraffic>> TrafficChanged;

	    private VpnTraffic currentTraffic;

	    public VpnTraffic CurrentTraffic
	    {
	        get => currentTraffic;
	        set
	        {
	            // Equals treats two nulls as equal, so assigning null while the value is already
	            // null raises nothing.
	            if (Equals(currentTraffic, value))
	                return;

	            currentTraffic = value;

	            TrafficChanged?.Invoke(this, new EventArgs<VpnTraffic>(value));
	        }
	    }
    }
}
