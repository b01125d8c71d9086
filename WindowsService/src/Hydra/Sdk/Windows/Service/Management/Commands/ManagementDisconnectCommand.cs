/*
 * Handles the "disconnect" management command: it stops the events server, then disconnects the
 * VPN client and blocks until that finishes, answering with the shared success or error JSON.
 */
using Hydra.Sdk.Vpn2.Service;

namespace Hydra.Sdk.Windows.Service.Management.Commands
{
    class ManagementDisconnectCommand : ManagementCommand
    {
        private readonly IHydraVpnClient vpnClient;
        private readonly EventsTcpServer eventsTcpServer;

        public ManagementDisconnectCommand(IHydraVpnClient vpnClient, EventsTcpServer eventsTcpServer)
        {
            this.vpnClient = vpnClient;
            this.eventsTcpServer = eventsTcpServer;
        }

        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "disconnect");
        }

        public override string Handle(string data)
        {
            try
            {
                // Stopping the events listener first ends its accept loop; any exception from
                // either step becomes the error result instead of reaching the caller.
                eventsTcpServer.Stop();
                vpnClient.Disconnect().GetAwaiter().GetResult();
                return SuccessResult();
            }
            catch
            {
                return ErrorResult();
            }
        }
    }
}
