/*
 * Decides whether the VPN should connect on its own by matching the machine's active network
 * interfaces and the current Wi-Fi security against the network kinds enabled in
 * ISupportedNetworks. It also lets callers raise TryingConnect with whether a connection is
 * allowed, which NotificationService subscribes to.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Vpn.Networks;
using SimpleWifi;
using SimpleWifi.Win32;
using Hydra.Sdk.Windows.Logger;

namespace BrabeTia.Logic.Vpn.Helpers
{
    public class AutoConnection : IAutoConnection
    {
        public event EventHandler<EventArgs<bool>> TryingConnect;

        private ISupportedNetworks SupportedNetworks { get; }

        public AutoConnection(ISupportedNetworks supportedNetworks)
        {
            SupportedNetworks = supportedNetworks;
        }

        /// <summary>
        /// Checks run in this order: public Wi-Fi, private Wi-Fi, then other networks. The first
        /// enabled kind that matches returns true. Wi-Fi security is queried only when a wireless
        /// interface is up.
        /// </summary>
        public bool ShouldConnectAutomatically()
        {
            var wifiConnected = WifiConnected();

            if (SupportedNetworks.PublicWifi && wifiConnected && SuitableWifiConnected(false))
                return true;

            if (SupportedNetworks.PrivateWifi && wifiConnected && SuitableWifiConnected(true))
                return true;

            return SupportedNetworks.OtherNetworks && IsOtherNetworkConnected();
        }

        public void RaiseTryingConnect(bool canConnect)
        {
            TryingConnect?.Invoke(this, new EventArgs<bool>(canConnect));
        }

        private static bool WifiConnected()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up &&
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
        }

        private static bool IsOtherNetworkConnected()
        {
            // Matches any interface that is up and is not wireless, loopback or tunnel, such as
            // Ethernet.
            return NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }

        /// <summary>
        /// With secured false it looks for a WLAN interface whose current connection has security
        /// disabled; with true it looks for a secured one. With two adapters, one open and one
        /// secured, both calls return true.
        /// </summary>
        private static bool SuitableWifiConnected(bool secured)
        {
            try
            {
                var client = new WlanClient();

                return client.Interfaces.Any(wlanInterface => wlanInterface.CurrentConnection.wlanSecurityAttributes.securityEnabled == secured);
            }
            catch (ArgumentNullException ex)
            {
                HydraLogger.Error("Cannot get wi-fi information", ex);
                return false;
            }
            catch (NullReferenceException ex)
            {
                HydraLogger.Error("Cannot get wi-fi information", ex);
                return false;
            }
        }
    }
}
