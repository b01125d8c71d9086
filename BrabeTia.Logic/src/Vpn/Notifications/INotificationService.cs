using BrabeTia.Logic.Common;
using System;

namespace BrabeTia.Logic.Vpn.Notifications
{
    public interface INotificationService
    {
        /// <summary>
        /// По ивенту нужно показывать попап о том, что мы предлагаем включить VPN,
        /// т.к. сейчас уровень защиты низкий
        /// </summary>
        event EventHandler<EventArgs<bool>> OnRequestNotification;

        /// <summary>
        /// These flags choose which Wi‑Fi kinds trigger the popup.
        /// </summary>
        bool NotifyOnPublicWifi { get; set; }
        bool NotifyOnPrivateWifi { get; set; }
    }
}
