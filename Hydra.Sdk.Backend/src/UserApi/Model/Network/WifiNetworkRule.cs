using System.Collections.Generic;

namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Rule for Wi-Fi networks, narrowed to the listed SSIDs and BSSIDs when any are given.
    /// </summary>
    public class WifiNetworkRule : NetworkRuleBase
    {
        public WifiNetworkRule(List<string> ssids, List<string> bssids, bool enable) : base(NetworkType.Wifi, enable)
        {
            Ssids = ssids;
            Bssids = bssids;
        }

        public List<string> Ssids { get; }
        public List<string> Bssids { get; }
    }
}
