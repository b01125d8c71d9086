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
	            // Equals on VpnTraffic decides which updates count as changes.
	            if (Equals(currentTraffic, value))
	                return;

	            // Handlers run before the field is updated, so reading CurrentTraffic inside a
	            // handler still returns the previous value.
	            TrafficChanged?.Invoke(this, new EventArgs<VpnTraffic>(value));

	            currentTraffic = value;
	        }
	    }
    }
}
