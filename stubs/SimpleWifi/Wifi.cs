// Stands in for SimpleWifi.Wifi of the SimpleWifi package (not served), which lists access points
// through wlanapi.dll. This machine has no Wi-Fi, so there are no access points.
using System.Collections.Generic;

namespace SimpleWifi
{
    public class Wifi
    {
        /// <summary>
        /// The access points the Wi-Fi interfaces see; none without a Wi-Fi interface.
        /// </summary>
        public List<AccessPoint> GetAccessPoints()
        {
            return new List<AccessPoint>();
        }
    }
}
