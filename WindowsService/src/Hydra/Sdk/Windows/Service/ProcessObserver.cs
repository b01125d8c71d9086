/*
 * Ties the service's lifetime to another process: Start looks the process up by id, and a
 * background task waits for it to exit and then stops the service.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Service
{
    class ProcessObserver
    {
        private Process _currentProcess;
        private readonly VpnService _vpnService;

        public ProcessObserver(VpnService vpnService)
        {
            _vpnService = vpnService;
        }

        /// <summary>
        /// Throws when no process has that id, before any task starts; VpnService catches this in
        /// OnStart and stops itself.
        /// </summary>
        public void Start(int processId)
        {
            _currentProcess = Process.GetProcessById(processId);

            Task.Run(() =>
            {
                WaitForExit();
            });
        }

        private void WaitForExit()
        {
            _currentProcess.WaitForExit();

            _vpnService.Stop();
        }
    }
}
