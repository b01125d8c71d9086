using System;
using Hydra.Sdk.Common.Provider;

namespace Hydra.Sdk.Backend.IoC
{
    /// <summary>
    /// Backend settings shared through the container; only the carrier id can change later.
    /// </summary>
    public class BackendServerConfiguration : IBackendConfigurationProvider
    {
        public BackendServerConfiguration(string carrierId, string vpnServerUrl, string deviceId)
        {
            VpnServerUrl = vpnServerUrl;
            DeviceId = deviceId;
            CarrierId = carrierId;
        }

        /// <summary>
        /// No code here raises this event, including UpdateCarrierId.
        /// </summary>
        public event EventHandler CarrierIdChanged;

        public string VpnServerUrl { get; }
        public string DeviceId { get; }
        public string CarrierId { get; private set; }

        /// <summary>
        /// No validation, so null or empty replaces a checked value.
        /// </summary>
        public void UpdateCarrierId(string carrierId)
        {
            CarrierId = carrierId;
        }
    }
}
