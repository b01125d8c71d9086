/*
 * Handles the enableKillSwitch management command by calling EnableKillSwitch on the VPN client.
 * Only the command name in the data is checked, and the rest is ignored. Any exception is turned
 * into an error result instead of being rethrown.
 */
using System;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    class ManagementEnableKillSwitchCommand : ManagementCommand
    {
        private readonly VpnClient vpnClient;
        private readonly EventsTcpServer eventsTcpServer;

        public ManagementEnableKillSwitchCommand(VpnClient vpnClient, EventsTcpServer eventsTcpServer)
        {
            this.vpnClient = vpnClient;
            this.eventsTcpServer = eventsTcpServer;
        }

        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "enableKillSwitch");
        }

        public override string Handle(string data)
        {
            try
            {
                vpnClient.EnableKillSwitch();

                return SuccessResult();
            }
            catch (Exception)
            {
                return ErrorResult();
            }
        }
    }
}
