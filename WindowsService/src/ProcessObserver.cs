using System.Diagnostics;
using Hydra.Sdk.Windows.IoC;
using WindowsService.Foundation.Firewall.NetFilter;

namespace WindowsService
{
    /// <summary>
    /// Watches one client process and tears down filtering and the VPN when it exits.
    /// </summary>
    internal class ProcessObserver
    {
        private readonly VpnService vpnService;
        private Process currentProcess;

        public ProcessObserver(VpnService vpnService)
        {
            this.vpnService = vpnService;
        }

        /// <summary>
        /// Process.GetProcessById throws when no process has this id, so Start fails before the
        /// exit is watched.
        /// </summary>
        public void Start(int processId)
        {
            currentProcess = Process.GetProcessById(processId);

            // Exited is raised for any process; Mono's WaitForExit returns at once for a process
            // it did not start itself.
            currentProcess.Exited += (sender, args) => this.WaitForExit();
            currentProcess.EnableRaisingEvents = true;
        }

        private void WaitForExit()
        {
            this.currentProcess.WaitForExit();
            // Filtering is disabled before the VPN stops, so it does not outlive the watched
            // client.
            HydraIoc.Container.Resolve<INetFilterSdkService>().Disable();
            vpnService.Stop();
        }
    }
}
