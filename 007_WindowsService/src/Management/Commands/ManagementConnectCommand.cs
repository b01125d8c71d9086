using Hydra.Sdk.Vpn2.Config;
using Hydra.Sdk.Vpn2.Service;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Windows.Service.Management.Commands
{
    class ManagementConnectCommand : ManagementCommand
    {
        private readonly EventsTcpServer eventsTcpServer;
        private readonly IHydraVpnClient vpnClient;
        private HydraConfigParams configParams;

        public ManagementConnectCommand(IHydraVpnClient vpnClient, EventsTcpServer eventsTcpServer)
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
                configParams = GetConfigParams(json);
                ConnectionInfo statusModel = vpnClient.Connect(configParams).Result;
                var eventsPort = eventsTcpServer.Start();

                return !statusModel.ServiceError.HasValue && eventsPort >= 0 ? SuccessResult(eventsPort) : ErrorResult();
            }
            catch
            {
                return ErrorResult();
            }
        }

        private static string SuccessResult(int port)
        {
            var result = SuccessResult();
            return result.Insert(result.IndexOf("}", System.StringComparison.Ordinal), $", \"eventsPort\" : {port} ");
        }

        private HydraConfigParams GetConfigParams(JObject data)
        {
            var x = new HydraConfigParams
                    {
                        Channel = data["channel"] != null
                                      ? data["channel"].ToObject<string>()
                                      : string.Empty,
                        ConnectionString = data["connectionString"] != null
                                               ? data["connectionString"].ToObject<string>()
                                               : string.Empty,
                        DestinationIp = data["destinationIp"] != null
                                            ? data["destinationIp"].ToObject<string>()
                                            : string.Empty,
                        Patch = data["patch"] != null
                                    ? data["patch"].ToObject<string>()
                                    : string.Empty,
                        UserHash = data["userHash"] != null
                                       ? data["userHash"].ToObject<string>()
                                       : string.Empty,
                        Version = data["version"] != null
                                      ? data["version"].ToObject<string>()
                                      : string.Empty,
                        BypassDomains = data["bypassDomains"] != null
                                            ? data["bypassDomains"].ToObject<string[]>()
                                            : new string[0],
                        ReconnectOnWakeUp = data["reconnectOnWakeUp"] == null ||
                                            data["reconnectOnWakeUp"].ToObject<bool>(),
                        ExecutablesFolder = data["executablesFolder"] != null
                                                ? data["executablesFolder"].ToObject<string>()
                                                : string.Empty,
                        Servers = data["servers"] != null
                                      ? data["servers"].ToObject<string[]>()
                                      : new string[0],
                        IsPkiOn = data["isPkiOn"] != null
                                  ? data["isPkiOn"].ToObject<bool>()
                                  : true,
                        IpAddresses = data["ipAddresses"] != null
                                          ? data["ipAddresses"].ToObject<string[]>()
                                          : new string[0]
                    };

            if (data["destinationPort"] != null)
            {
                x.DestinationPort = data["destinationPort"].ToObject<int>();
            }
            return x;
        }
    }
}
