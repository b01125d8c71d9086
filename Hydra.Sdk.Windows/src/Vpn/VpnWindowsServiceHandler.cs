/*
 * Starts the VPN Windows service, configured by name, and hands it a local TCP port and this
 * process's id as start arguments. StartAsync runs the blocking service-control work on the thread
 * pool: pick a free loopback port, stop the service if it can be stopped, start it and wait for it
 * to run. The port is published to VpnServicePortProvider only after the service reports running,
 * and any exception is logged and turned into false.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;
using Hydra.Sdk.Windows.Logger;

namespace Hydra.Sdk.Windows.Vpn
{
    /// <summary>
    ///     Helps maintain VPN Service lifecycle
    /// </summary>
    internal class VpnWindowsServiceHandler
    {
        private readonly HydraConfigurationProvider hydraConfigurationProvider;
        private readonly VpnServicePortProvider servicePortProvider;

        /// <summary>
        ///     Initializes a new instance of the <see cref="VpnWindowsServiceHandler" /> class.
        /// </summary>
        /// <param name="hydraConfigurationProvider">The hydra configuration provider.</param>
        /// <param name="servicePortProvider">The service port provider</param>
        public VpnWindowsServiceHandler(HydraConfigurationProvider hydraConfigurationProvider,
            VpnServicePortProvider servicePortProvider)
        {
            this.hydraConfigurationProvider = hydraConfigurationProvider;
            this.servicePortProvider = servicePortProvider;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns>True - service is started, False else</returns>
        public async Task<bool> StartAsync()
        {
            // Task.Run keeps the waits of up to 10 and 30 seconds off the caller's thread.
            return await Task.Run(() =>
                {
                    return StartInternal();
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Determines whether is the running.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if is running; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRunning()
        {
            using (ServiceController serviceController =
                new ServiceController(hydraConfigurationProvider.Configuration.ServiceName))
            {
                try
                {
                    // Reading Status throws when the service is not installed or cannot be
                    // queried; that is reported as not running.
                    return serviceController.Status == ServiceControllerStatus.Running;
                }
                catch
                {
                    return false;
                }
            }
        }

        private static int GetFreePort()
        {
            while (true)
            {
                try
                {
                    // Port 0 lets the OS pick an unused loopback port; the listener is stopped at
                    // once so the service can bind that port.
                    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    int free = ((IPEndPoint) listener.LocalEndpoint).Port;
                    listener.Stop();
                    return free;
                }
                catch
                {
                    continue;
                }
            }
        }

        private bool StartInternal()
        {
            HydraLogger.Trace("Starting VPN service");

            try
            {
                int freePort = GetFreePort();
                // The current process id travels to the service as its second start argument,
                // formatted without culture-specific characters.
                string processId = System.Diagnostics.Process.GetCurrentProcess().Id
                    .ToString(CultureInfo.InvariantCulture);

                using (ServiceController serviceController =
                    new ServiceController(hydraConfigurationProvider.Configuration.ServiceName))
                {
                    HydraLogger.Trace("Starting VPN service with parameters: FreePort={0}; ProcessId={1}", freePort,
                        processId);
                    // A running service that accepts stop is stopped first and restarted with the
                    // new port; if it does not stop within 10 seconds, the wait throws and
                    // StartInternal returns false.
                    if (serviceController.CanStop)
                    {
                        HydraLogger.Trace("VPN service can be stopped");
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                        HydraLogger.Trace("VPN service stopped");
                    }

                    serviceController.Start(new[]
                    {
                        freePort.ToString(CultureInfo.InvariantCulture),
                        processId
                    });

                    // The wait is bounded at 30 seconds, the time the service control manager
                    // itself gives a service to start; a timeout throws into the catch below.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        HydraLogger.Trace("VPN service started");
                        // The port is stored only on success, so a failed start leaves the
                        // previous value.
                        servicePortProvider.Port = freePort;
                        return true;
                    }

                    HydraLogger.Trace("Failed to start VPN service");
                    return false;
                }
            }
            catch (Exception exception)
            {
                HydraLogger.Error("Exception during start of VPN windows service", exception);
                return false;
            }
        }
    }
}
