using System.ComponentModel;
using System.Linq;
using Hydra.Sdk.Windows.Logger;
using SimpleWifi;
using SimpleWifi.Win32;

namespace BrabeTia.Logic.Helper
{
    /// <summary>
    /// Reads the Wi-Fi connection through the WLAN API; each property asks it again.
    /// </summary>
    public class WifiHelper : IWifiHelper
    {
        public bool PublicWifiConnected => new Wifi().GetAccessPoints().Any(accessPoint => accessPoint.IsConnected) && SecurityEnabled(false);

        /// <summary>
        /// Whether a Wi-Fi interface's current connection has the given security. The WLAN API fails
        /// for an interface without a connection, which counts as no match.
        /// </summary>
        private static bool SecurityEnabled(bool securityEnabled)
        {
            try
            {
                return new WlanClient().Interfaces.Any(wlanInterface => wlanInterface.CurrentConnection.wlanSecurityAttributes.securityEnabled == securityEnabled);
            }
            catch (Win32Exception ex)
            {
                HydraLogger.Error("Cannot get wi-fi information", ex);
                return false;
            }
        }
    }
}
