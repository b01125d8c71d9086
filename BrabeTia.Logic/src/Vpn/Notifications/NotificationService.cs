/*
 * Asks the UI for a network-safety notification when an automatic connection attempt is refused
 * while on Wi-Fi, using the user's opt-ins stored in NotificationSettings. The event argument is
 * false for public Wi-Fi and true for private Wi-Fi.
 */
using System;
using BrabeTia.Logic.Common;
using BrabeTia.Logic.Settings;
using BrabeTia.Logic.Vpn.Helpers;
using BrabeTia.Logic.Helper;

namespace BrabeTia.Logic.Vpn.Notifications
{
    public class NotificationService : INotificationService
    {
        public event EventHandler<EventArgs<bool>> OnRequestNotification;

        public bool NotifyOnPublicWifi
        {
            get => NotificationSettings.NotifyOnPublicWifi;
            set => NotificationSettings.NotifyOnPublicWifi = value;
        }
        public bool NotifyOnPrivateWifi
        {
            get => NotificationSettings.NotifyOnPrivateWifi;
            set => NotificationSettings.NotifyOnPrivateWifi = value;
        }

        private readonly IWifiHelper wifiHelper;

		public NotificationService(IWifiHelper wifiHelper, IAutoConnection autoConnection)
        {
            this.wifiHelper = wifiHelper;

            autoConnection.TryingConnect += HandleVpnConnectionChange;
        }

	    private void HandleVpnConnectionChange(object sender, EventArgs<bool> e)
	    {
		    // Only a refused attempt (Data false) on connected Wi-Fi goes further. If both the
		    // public and private checks hold, two notifications are raised, the public one first.
		    if (e.Data || !wifiHelper.WifiConnected) return;

	        if (wifiHelper.PublicWifiConnected && NotifyOnPublicWifi)
	            OnRequestNotification?.Invoke(this, new EventArgs<bool>(false));

	        if (wifiHelper.PrivateWifiConnected && NotifyOnPrivateWifi)
	            OnRequestNotification?.Invoke(this, new EventArgs<bool>(true));
        }
    }
}
