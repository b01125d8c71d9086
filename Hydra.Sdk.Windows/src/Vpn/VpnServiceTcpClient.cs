/*
 * Sends JSON commands to a local service over a loopback TCP connection that is reused across
 * commands, and turns each reply into a JObject. Each command method builds its JSON with
 * Newtonsoft, passes it to SendCommand and reads the reply's isSuccess flag. SendCommand connects
 * on demand, appends the "#" terminator, writes, performs one read, cuts the text at the first "}"
 * and parses it; any exception along the way becomes a {"isSuccess": false} reply. The public
 * ConnectAsync retries the connect command, reports process states to VpnMediator and hands back
 * the events port on success.
 */
using Hydra.Sdk.Windows.Config;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Vpn.VpnStateMediator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Vpn
{
    internal class VpnServiceTcpClient
    {
        private readonly VpnMediator vpnMediator;
        private readonly VpnServicePortProvider vpnServicePortProvider;
        private readonly HydraConfig hydraConfig;
        /// <summary>
        /// Replaced with a new TcpClient when a connect attempt throws; the instance created by the
        /// constructor is IPv4-only.
        /// </summary>
        private TcpClient tcpClient;
        /// <summary>
        /// Config text of the most recent connect command.
        /// </summary>
        private string config;

        public VpnServiceTcpClient(VpnServicePortProvider vpnServicePortProvider, VpnMediator vpnMediator, HydraConfig hydraConfig)
        {
            this.vpnServicePortProvider = vpnServicePortProvider;
            this.vpnMediator = vpnMediator;
            this.hydraConfig = hydraConfig;
            tcpClient = new TcpClient(AddressFamily.InterNetwork);
        }

        /// <summary>
        /// When non-empty, this is sent as the connect config instead of the one built from
        /// hydraConfig.
        /// </summary>
        private string OverrideConfig { get; set; }

        public async Task<VpnConnectionResult> ConnectAsync(HydraConfigParams configParams)
        {
            HydraLogger.Trace("before ConnectAsync");
            // Reported before the config is built, so if GetHydraConfig throws, the exception
            // propagates with VpnProcessStarting as the last state reported here.
            vpnMediator.OnVpnStateChanged(VpnState.VpnProcessStarting);

            config = string.IsNullOrEmpty(OverrideConfig)
                ? hydraConfig.GetHydraConfig(configParams)
                : OverrideConfig;

            // The anonymous object's property names become the JSON keys, giving command, config,
            // enableLogging and killSwitchEnabled.
            var commandString = JsonConvert.SerializeObject(new
            {
                command = "connect",
                config,
                enableLogging = configParams.EnableHydraLogs,
                killSwitchEnabled = configParams.EnableKillSwitch
            });

            // Three attempts, 5000 ms apart; the retry timing is traced at Connect.
            return await Connect(commandString, 3, 5000).ConfigureAwait(false);
        }

        public async Task<bool> BypassProcesses(List<string> bypassProcesses)
        {
            var commandString = JsonConvert.SerializeObject(new { command = "bypassProcesses", bypassProcesses = bypassProcesses});
            var obj = await SendCommand(commandString).ConfigureAwait(false);

            // SendCommand's failure reply always carries isSuccess. A service reply without it
            // makes the indexer return null, and ToObject then throws here, as in the other
            // command methods.
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> InitNetFilter(string driverName)
        {
            var commandString = JsonConvert.SerializeObject(new { command = "initNetFilter", driverName = driverName });
            var obj = await SendCommand(commandString).ConfigureAwait(false);

            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> DisconnectAsync()
        {
            // VpnProcessExited is reported after the reply arrives, whether or not the service
            // reports success.
            JObject obj = await SendCommand("{\"command\" : \"disconnect\"}").ConfigureAwait(false);
            vpnMediator.OnVpnStateChanged(VpnState.VpnProcessExited);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> DisableKillSwitchAsync()
        {
            var obj = await SendCommand("{\"command\" : \"disableKillSwitch\"}").ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> EnableKillSwitchAsync()
        {
            var commandString = JsonConvert.SerializeObject(new { command = "enableKillSwitch" });
            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingEnable()
        {
            var commandString = JsonConvert.SerializeObject(new { command = "throttling", cmd = "enable" });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingDisable()
        {
            var commandString = JsonConvert.SerializeObject(new { command = "throttling", cmd = "disable" });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingSetSpeedLimit(SpeedLimit limit)
        {
            var commandString =
                JsonConvert.SerializeObject(new { command = "throttling", cmd = "setSpeedLimit", limit = limit });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public Task<bool> ThrottlingAddSpeedLimit(SpeedLimit limit)
        {
            return ThrottlingSetSpeedLimit(limit);
        }

        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public Task<bool> ThrottlingUpdateSpeedLimit(SpeedLimit limit)
        {
            return ThrottlingSetSpeedLimit(limit);
        }

        public async Task<bool> ThrottlingClearSpeedLimit(SpeedLimit limit)
        {
            var commandString =
                JsonConvert.SerializeObject(new { command = "throttling", cmd = "clearSpeedLimit", limit = limit });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingAddProcess(string processName, SpeedLimit limit)
        {
            // Only limit.ClientId is sent to name the limit; a null limit throws before
            // SendCommand runs.
            var commandString =
                JsonConvert.SerializeObject(new
                {
                    command = "throttling",
                    cmd = "addProcess",
                    processName = processName,
                    limitClientId = limit.ClientId
                });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingRemoveProcess(string processName)
        {
            var commandString =
                JsonConvert.SerializeObject(new
                {
                    command = "throttling",
                    cmd = "removeProcess",
                    processName = processName
                });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingRemoveAllProcesses()
        {
            var commandString =
                JsonConvert.SerializeObject(new
                {
                    command = "throttling",
                    cmd = "removeAllProcess"
                });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        public async Task<bool> ThrottlingConfigure(ThrottlingConfiguration config)
        {
            // @in and @out escape C# keywords so the keys serialize as in and out. processes maps
            // each ClientId to its process names. ToDictionary runs while the object is built and
            // throws on a duplicate ClientId, so that exception reaches the caller instead of
            // becoming a false reply.
            var commandString = JsonConvert.SerializeObject(new
            {
                command = "throttling",
                cmd = "configure",
                isEnabled = config.IsEnabled,
                globalLimit = config.GlobalSpeedLimit,
                limits = config.SpeedLimits.Select(p => new
                {
                    clientId = p.ClientId,
                    @in = p.In,
                    @out = p.Out
                }),
                processes = config.SpeedLimits.ToDictionary(p => p.ClientId, p => p.ProcessesList.Select(pi => pi.ProcessName))
            });

            var obj = await SendCommand(commandString).ConfigureAwait(false);
            return obj["isSuccess"].ToObject<bool>();
        }

        private async Task<JObject> SendCommand(string command)
        {
            // add service expected ending for command string
            command += "#";

            HydraLogger.Trace("Sending command to service: {0}", command);
            string resultString;
            JObject reply;

            // Every exception from connecting, writing, reading or parsing lands in the catch
            // below, so callers always receive a reply object.
            try
            {
                // Skips connecting when the socket is already established. A failed connect is
                // swallowed inside this call, so the write below throws on the unconnected client
                // and takes the failure path.
                await ConnectAsync().ConfigureAwait(false);
                await WriteAsync(command).ConfigureAwait(false);

                // The single read gets a token that cancels after 100 seconds.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(100)))
                {
                    var result = await ReadAsync(cts.Token).ConfigureAwait(false);

                    // Keeps text up to the first "}" so trailing zero bytes from the fixed buffer
                    // and any extra data are dropped; replies must be flat objects. A reply with
                    // no "}" is cut to "", which fails to parse and takes the failure path.
                    resultString = result.Remove(result.IndexOf("}", StringComparison.Ordinal) + 1);
                    reply = JObject.Parse(resultString);
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Error("Error while reading from service: {0}", ex);
                resultString = "{ \"isSuccess\" : false}";
                reply = JObject.Parse(resultString);
            }

            HydraLogger.Trace("Got response from service: {0}", resultString);
            return reply;
        }

        /// <summary>
        /// Sends the connect command up to attempts times. With 3 and 5000, failures at counter 0,
        /// 1 and 2 each wait 5000 ms, so VpnProcessFailedToStart is reported after about 15000 ms
        /// of delays plus the send times. On success VpnProcessStarted is reported and the reply's
        /// eventsPort is returned; a success reply without eventsPort throws.
        /// </summary>
        private async Task<VpnConnectionResult> Connect(string commandString, int attempts, int delay)
        {
            var counter = 0;
            while (counter < attempts)
            {
                JObject obj = await SendCommand(commandString).ConfigureAwait(false);
                if (obj["isSuccess"].ToObject<bool>())
                {
                    vpnMediator.OnVpnStateChanged(VpnState.VpnProcessStarted);

                    var eventsPort = obj["eventsPort"].ToObject<int>();
                    return new VpnConnectionResult(true, eventsPort);
                }

                counter++;
                HydraLogger.Trace("Connection failed. Repeating in: {0} ms", delay);
                await Task.Delay(delay).ConfigureAwait(false);
            }

            vpnMediator.OnVpnStateChanged(VpnState.VpnProcessFailedToStart);
            return new VpnConnectionResult(false, -1);
        }

        /// <summary>
        /// A failed connect is logged, the socket is disposed and replaced, and no exception
        /// escapes; the caller's next stream access then fails.
        /// </summary>
        private async Task ConnectAsync()
        {
            if (IsConnected())
            {
                HydraLogger.Trace("Already connected");
                return;
            }

            try
            {
                await tcpClient.ConnectAsync(IPAddress.Loopback, vpnServicePortProvider.Port).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                HydraLogger.Error("Recreating tcp client", e);
                tcpClient.Dispose();
                tcpClient = new TcpClient();
            }
        }


        private async Task WriteAsync(string command)
        {
            // The whole UTF-8 command, terminator included, is written in one call.
            var bytes = System.Text.Encoding.UTF8.GetBytes(command);

            await GetStream().WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        private async Task<string> ReadAsync(CancellationToken cancellationToken)
        {
            // One read into a buffer sized to ReceiveBufferSize; the returned byte count is
            // ignored and the whole buffer is decoded.
            var bytes = new byte[tcpClient.ReceiveBufferSize];
            await GetStream().ReadAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);

            return Encoding.UTF8.GetString(bytes);
        }

        private NetworkStream GetStream()
        {
            // Throws InvalidOperationException when the client is not connected. The 2000 ms write
            // timeout is set again on each fetch.
            var networkStream = tcpClient.GetStream();
            networkStream.WriteTimeout = 2000;

            return networkStream;
        }

        /// <summary>
        /// Looks for this socket's local endpoint in the machine-wide table of active TCP
        /// connections and counts only Established as connected. If several entries match,
        /// SingleOrDefault throws; that, like an unbound socket or any other exception, gives
        /// false, so ConnectAsync tries to connect.
        /// </summary>
        private bool IsConnected()
        {
            try
            {
                var activeConnection = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                    .SingleOrDefault(x => x.LocalEndPoint.Equals(tcpClient.Client.LocalEndPoint));

                return activeConnection != null && activeConnection.State == TcpState.Established;
            }
            catch
            {
                return false;
            }
        }
    }
}
