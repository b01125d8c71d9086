/*
 * Handles the "connect" command: it reads config, enableLogging and killSwitchEnabled from the
 * request, connects the VPN client and waits for it, then starts the events server and replies
 * with the port that server listens on.
 */
using Newtonsoft.Json.Linq;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    class ManagementConnectCommand : ManagementCommand
    {
        private readonly EventsTcpServer eventsTcpServer;
        private readonly VpnClient vpnClient;

        public ManagementConnectCommand(VpnClient vpnClient, EventsTcpServer eventsTcpServer)
        {
            this.vpnClient = vpnClient;
            this.eventsTcpServer = eventsTcpServer;
        }

        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "connect");
        }

        public override string Handle(string data)
        {
            JObject json = GetJsonObject(data);

            try
            {
                // A missing key yields a null token, so ToObject throws and the command answers
                // with the error result, as it does for a failed connect.
                vpnClient.Connect(
                    json["config"].ToObject<string>(),
                    json["enableLogging"].ToObject<bool>(),
                    json["killSwitchEnabled"].ToObject<bool>()).GetAwaiter().GetResult();
                var eventsPort = eventsTcpServer.Start();

                return eventsPort >= 0 ? SuccessResult(eventsPort) : ErrorResult();
            }
            catch
            {
                return ErrorResult();
            }
        }

        private static string SuccessResult(int port)
        {
            var result = SuccessResult();
            // For port 50123 the reply becomes {"isSuccess" : true, "eventsPort" : 50123 }.
            return result.Insert(result.IndexOf("}", System.StringComparison.Ordinal), $", \"eventsPort\" : {port} ");
        }
    }
}
