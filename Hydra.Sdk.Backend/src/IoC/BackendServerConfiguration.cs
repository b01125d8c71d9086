/*
 * Holds the backend settings handed to the bootstrapper: the server address, the device id and the
 * carrier id. Only the carrier can change after construction, through UpdateCarrierId. The entry
 * assembly's version is read once, when the object is built.
 */
using System;
using System.Reflection;
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Backend.IoC
{
    public class BackendServerConfiguration : IBackendConfigurationProvider
    {
        public BackendServerConfiguration(string carrierId, string vpnServerUrl, string deviceId)
        {
            VpnServerUrl = vpnServerUrl;
            DeviceId = deviceId;
            CarrierId = carrierId;
        }

        public event EventHandler CarrierIdChanged;

        public string VpnServerUrl { get; }

        /// <summary>
        /// Version of the running program (its entry assembly), sent with provide requests.
        /// </summary>
        public string ApplicationVersion { get; } = Assembly.GetEntryAssembly()?.GetName().Version.ToString();

        public string DeviceId { get; }
        public string CarrierId { get; private set; }

        public void UpdateCarrierId(string carrierId)
        {
            CarrierId = carrierId;
        }
    }
}
