/*
 * Handles the disconnect management command by stopping the events server, blocking until the VPN
 * client has disconnected, and then disabling the kill switch.
 */
using System;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    class ManagementDisconnectCommand : ManagementCommand
    {
        private readonly VpnClient vpnClient;
        private readonly EventsTcpServer eventsTcpServer;

        public ManagementDisconnectCommand(VpnClient vpnClient, EventsTcpServer eventsTcpServer)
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
                // The steps run in this order. If stopping the server or disconnecting throws, the
                // later steps are skipped and an error result is returned, so the kill switch can
                // remain enabled.
                eventsTcpServer.Stop();
                vpnClient.Disconnect().GetAwaiter().GetResult();
                vpnClient.DisableKillSwitch();
                
                return SuccessResult();
            }
            catch (Exception)
            {
                return ErrorResult();
            }
        }
    }
}
