/*
 * Tracks whether the machine has usable network connectivity and reports changes through
 * NetworkChangedEvent, driven by the .NET NetworkChange availability and address events.
 * SaveTapInterface records the interface to treat as the TAP interface. While that interface is
 * the current route, availability changes are ignored and GetDefaultNetworkName returns the name
 * cached earlier by SaveCurrentInterfaceName. When public Wi-Fi newly appears, subscribers first
 * get a false signal and then the real state.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Helper;
using SimpleWifi;
using SimpleWifi.Win32;
using Hydra.Sdk.Windows.Logger;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;

namespace BrabeTia.Logic.Vpn.Networks
{
    public class WindowsNetworkState : INetworkState
    {
        public event EventHandler<EventArgs<bool>> NetworkChangedEvent;

        /// <summary>
        /// Evaluated from the OS on every read, not cached.
        /// </summary>
        public bool Connected => IsAvailableNetworkActive();

        private readonly IWifiHelper wifiHelper;

        private NetworkInterface tapInterface;
        private ExtendedNetworkName currentExtendedNetworkName;
        /// <summary>
        /// Set while a public Wi-Fi transition is being reported, so address changes that arrive
        /// during the one-second delay are dropped.
        /// </summary>
        private bool ignoreAddressChanging;
        /// <summary>
        /// Remembers whether public Wi-Fi was already seen, so the false-then-real signal fires
        /// once for each move onto public Wi-Fi.
        /// </summary>
        private bool publicWifi;

	    public WindowsNetworkState(IWifiHelper wifiHelper)
        {
            this.wifiHelper = wifiHelper;

            NetworkChange.NetworkAvailabilityChanged += OnChange;
            NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
            ignoreAddressChanging = false;
            // Seeding the flag stops a public network that is already joined at startup from
            // triggering the transition signal.
            publicWifi = this.wifiHelper.PublicWifiConnected;
        }

        // Windows reinstalls the network interfaces several times during connection.
        // We need to intercept these additional events.
        private async void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs args)
        {
            if (ignoreAddressChanging)
                return;

            // The cached name is refreshed only when it was already Wi-Fi, so switching access
            // points updates the network name.
            if (Connected && currentExtendedNetworkName != null && currentExtendedNetworkName.IsWiFi)
                currentExtendedNetworkName = GetWiFiName();

            var connected = Connected && IsAvailableNetworkActive();

	        // On moving onto public Wi-Fi, subscribers get false, then after one second the
	        // current state. Address events arriving in between are ignored.
	        if (connected && wifiHelper.PublicWifiConnected && !publicWifi)
	        {
	            publicWifi = true;
	            NetworkChangedEvent?.Invoke(this, new EventArgs<bool>(false));
	            ignoreAddressChanging = true;
	            // Being async void, the handler returns to its caller here; events raised during
	            // the delay see ignoreAddressChanging set and return early.
	            await Task.Delay(1000);
	        }

            NetworkChangedEvent?.Invoke(this, new EventArgs<bool>(connected));
            ignoreAddressChanging = false;

	        // Clearing the flag once public Wi-Fi is gone lets the next public network trigger the
	        // signal again.
	        if (!wifiHelper.PublicWifiConnected) publicWifi = false;
        }

        private void OnChange(object sender, NetworkAvailabilityEventArgs args)
        {
            // While the TAP interface is the current route, availability changes are neither
            // reported nor allowed to overwrite the cached name.
            if (IsTapInterface())
                return;

            SaveCurrentInterfaceName();
            // Reports true only if the OS says a network is available and the best-route interface
            // passes ValidateNetwork.
            NetworkChangedEvent?.Invoke(this, new EventArgs<bool>(args.IsAvailable && IsAvailableNetworkActive()));
        }

        #region Network

        public void SaveTapInterface()
        {
            // Records the best-route interface at call time; IsTapInterface later compares the
            // current interface's Id against it.
            tapInterface = NetworkInterfacesHelper.GetBestInterface();
        }

        public string GetDefaultNetworkName()
        {
            // This returns the name cached before the TAP route took over, so
            // SaveCurrentInterfaceName must have run earlier.
            if (IsTapInterface())
                return currentExtendedNetworkName.NetworkName;

            return GetInnerDefaultNetworkName().NetworkName;
        }

        public void SaveCurrentInterfaceName()
        {
            if (!IsTapInterface())
                currentExtendedNetworkName = GetInnerDefaultNetworkName();
        }

        #endregion

        #region Utility

        private static ExtendedNetworkName GetWiFiName()
        {
            try
            {
                // Uses the name of the access point that reports itself connected. If none does,
                // the name is empty but IsWiFi stays true.
                var activeWifi = new Wifi().GetAccessPoints().FirstOrDefault(x => x.IsConnected);
                return new ExtendedNetworkName(true, activeWifi == null ? string.Empty : activeWifi.Name);
            }
            catch (System.Exception ex)
            {
                HydraLogger.Error("Cannot get default network name", ex);
                // An error gives a non-Wi-Fi result with an empty name, so later address changes
                // do not refresh it.
                return new ExtendedNetworkName(false, string.Empty);
            }
        }

        private static ExtendedNetworkName GetInnerDefaultNetworkName()
        {
            try
            {
                var netInterface = NetworkInterfacesHelper.GetCurrentNetworkInterface();

                if (netInterface == null || netInterface.OperationalStatus == OperationalStatus.Down)
                    return new ExtendedNetworkName(false, string.Empty);

                // Any interface that is up and not wireless is labelled with the localized LAN
                // name resource.
                if (netInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                    return new ExtendedNetworkName(false, BrabeTiaLogic.Resources.Properties.Resources.DefaultNetworkNameLan);

                return GetWiFiName();
            }
            catch (System.Exception ex)
            {
                HydraLogger.Error("Cannot get default network name", ex);
                return new ExtendedNetworkName(false, string.Empty);
            }
        }

        /// <summary>
        /// Rejects a null interface, one that is not up, and tunnel or loopback interfaces, so
        /// these never count as connectivity.
        /// </summary>
        private static bool ValidateNetwork(NetworkInterface networkInterface)
        {
            if (networkInterface == null)
                return false;

            if (networkInterface.OperationalStatus != OperationalStatus.Up)
                return false;

            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                return false;

            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                return false;

            return true;
        }

		private static bool IsAvailableNetworkActive()
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
				return false;

			var bestRoute = NetworkInterfacesHelper.GetBestInterface();
            return ValidateNetwork(bestRoute);
        }

	    private bool IsTapInterface()
	    {
	        var currentRoute = NetworkInterfacesHelper.GetCurrentNetworkInterface();
	        // Compares interfaces by Id. Returns false when no TAP interface was saved or no
	        // current interface is found.
	        return tapInterface != null && currentRoute != null && tapInterface.Id == currentRoute.Id;
	    }

        #endregion

        /// <summary>
        /// Pairs a network name with whether it came from Wi-Fi; IsWiFi decides whether address
        /// changes refresh the name.
        /// </summary>
        private class ExtendedNetworkName
        {
            public bool IsWiFi { get; }
            public string NetworkName { get; }

            public ExtendedNetworkName(bool isWiFi, string networkName)
            {
                IsWiFi = isWiFi;
                NetworkName = networkName;
            }
        }
    }
}
