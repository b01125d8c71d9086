/*
 * Handles the disableKillSwitch management command by calling DisableKillSwitch on the VPN client.
 * The request is matched on its command name alone. Any exception becomes an error result, so
 * failures go back to the caller as a reply instead of being thrown.
 */
using System;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    class ManagementDisableKillSwitchCommand : ManagementCommand
    {
        private readonly VpnClient vpnClient;
        private readonly EventsTcpServer eventsTcpServer;

        public ManagementDisableKillSwitchCommand(VpnClient vpnClient, EventsTcpServer eventsTcpServer)
        {
            this.vpnClient = vpnClient;
            this.eventsTcpServer = eventsTcpServer;
        }

        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "disableKillSwitch");
        }

        public override string Handle(string data)
        {
            try
            {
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
