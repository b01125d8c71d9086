/*
 * Answers the "check" command from state kept by VPN client events. Connected sets the flag,
 * Disconnected clears it and zeroes both counters, and StatisticsChanged stores the latest
 * received and sent byte totals. Handle only formats that state into the success reply.
 */
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    internal class ManagementCheckCommand : ManagementCommand
    {
        private bool isConnected;
        private long bytesReceived;
        private long bytesSent;

        public ManagementCheckCommand(VpnClient vpnClient)
        {
            vpnClient.Connected += (sender, args) =>
            {
                isConnected = true;
            };
            vpnClient.Disconnected += (sender, args) =>
            {
                isConnected = false;
                bytesReceived = 0;
                bytesSent = 0;
            };
            vpnClient.StatisticsChanged += (sender, args) =>
                                           {
                                               bytesReceived = args.Value.Rx;
                                               bytesSent = args.Value.Tx;
                                           };
        }

        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "check");
        }

        public override string Handle(string data)
        {
            return SuccessCheckResult();
        }

        protected string SuccessCheckResult()
        {
            var result = SuccessResult();
            // Inserts before the first "}", so with connected true, 10 bytes received and 5 sent
            // the reply is {"isSuccess" : true, "isConnected" : true, "bytesReceived" : 10,
            // "bytesSent" : 5 }; bool.ToString gives "True", so it is lowercased for JSON.
            return result.Insert(result.IndexOf("}", System.StringComparison.Ordinal),
                $", \"isConnected\" : {isConnected.ToString().ToLowerInvariant()}, \"bytesReceived\" : {bytesReceived}, \"bytesSent\" : {bytesSent} ");
        }
    }
}
