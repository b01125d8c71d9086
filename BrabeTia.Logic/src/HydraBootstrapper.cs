/*
 * Starts the HYDRA SDK with two configurations: a backend one built from the carrier id, VPN
 * server address and device id, and a Windows one for the named service.
 */
using Hydra.Sdk.Backend.IoC;
using Hydra.Sdk.Windows.IoC;

namespace BrabeTia.Logic
{
    /// <summary>
    /// The HYDRA bootstrapper class
    /// </summary>
    public static class HydraBootstrapper
    {
        /// <summary>
        /// Bootstraps the hydra.
        /// </summary>
        public static void BootstrapHydra(string serviceName, string carrierId, string deviceId, string vpnServerAddress)
        {
            var backendConfiguration = new BackendServerConfiguration(carrierId, vpnServerAddress, deviceId);
            // ReconnectOnWakeUp is on, so the SDK reconnects after the machine resumes.
            var windowsConfiguration = new HydraWindowsConfiguration(serviceName)
            {
                ReconnectOnWakeUp = true
            };

            new HydraWindowsBootstrapper().Bootstrap(backendConfiguration, windowsConfiguration);
        }
    }
}
