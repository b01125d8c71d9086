/*
 * Wires the management protocol to the VPN client. It resolves the client from the IoC container
 * and shares one events server among the commands that connect or disconnect. Each received
 * command goes to the first command object whose CanHandle accepts it. Start opens the management
 * listener; a listener failure calls Stop, which closes it and disconnects the VPN.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hydra.Sdk.Windows.IoC;
using WindowsService.Management.Commands;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management
{
    internal class VpnManagement
    {
        private readonly List<ManagementCommand> commands;
        private readonly EventsTcpServer eventsTcpServer;
        private readonly VpnClient hydraVpnClient;
        private ManagementTcpServer managementTcpServer;

        public VpnManagement()
        {
            hydraVpnClient = HydraIoc.Container.Resolve<VpnClient>();
            eventsTcpServer = new EventsTcpServer(hydraVpnClient);

            commands = new List<ManagementCommand>
            {
                new ManagementCheckCommand(hydraVpnClient),
                new ManagementConnectCommand(hydraVpnClient, eventsTcpServer),
                new ManagementDisconnectCommand(hydraVpnClient, eventsTcpServer),
                new ManagementEnableKillSwitchCommand(hydraVpnClient, eventsTcpServer),
                new ManagementDisableKillSwitchCommand(hydraVpnClient, eventsTcpServer),
                new ManagementInitNetFilterCommand()
            };
        }

        public void Start(int tcpPort)
        {
            managementTcpServer = new ManagementTcpServer(tcpPort);
            managementTcpServer.DataReceived += ManagementTcpServerOnDataReceived;
            managementTcpServer.Failed += ManagementTcpServer_Failed;
            managementTcpServer.Start();
        }

        public void Stop()
        {
            managementTcpServer?.Stop();
            hydraVpnClient.Disconnect();
        }

        private void ManagementTcpServer_Failed(object sender, System.EventArgs e)
        {
            Stop();
        }

        private void ManagementTcpServerOnDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
        {
            // The first match wins, and a request that no command accepts gets no reply at all.
            var command = commands.FirstOrDefault(x => x.CanHandle(dataReceivedEventArgs.Data));
            if (command == null)
            {
                return;
            }

            // Handling runs on the thread pool so the reader keeps reading; replies to several
            // commands from one client may therefore come back in a different order.
            Task.Run(() =>
            {
                var result = command.Handle(dataReceivedEventArgs.Data);
                managementTcpServer.SendResponse(result, dataReceivedEventArgs.Client);
            });
        }
    }
}
