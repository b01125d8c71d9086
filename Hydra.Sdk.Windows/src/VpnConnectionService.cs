/*
 * Coordinates a VPN session with a local service. It makes sure the service is running, sends
 * commands through VpnServiceTcpClient, and after a successful connect listens on a second
 * loopback socket at the returned events port. The listener runs on a background task, splits the
 * byte stream into JSON events and turns them into IsConnected, Statistics and the public events.
 * isReconnectionEnabled and currentConfigParams are shared between Connect, Disconnect and the
 * mediator handler: while reconnection is enabled and the service runs, a disabled VPN state
 * triggers a disconnect followed by a connect with the last parameters. Most other public methods
 * log and forward to the TCP client.
 */
using Hydra.Sdk.Windows.Config;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.EventArgs;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Misc;
using Hydra.Sdk.Windows.Vpn;
using Hydra.Sdk.Windows.Vpn.VpnStateMediator;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows
{
    internal class VpnConnectionService
    {
        private readonly VpnWindowsServiceHandler serviceHandler;
        private readonly VpnServiceTcpClient serviceTcpClient;

        /// <summary>
        /// Replaced on every StartCheckTask call. The listener loop and ProcessEvent read this
        /// field, and a "disconnected" event cancels it so the loop closes its socket.
        /// </summary>
        private CancellationTokenSource checkCancellationTokenSource;
        /// <summary>
        /// Parameters of the last Connect call, reused by the state handler to reconnect.
        /// </summary>
        private HydraConfigParams currentConfigParams;
        /// <summary>
        /// True only after a successful connect. Disconnect and the state handler clear it, which
        /// keeps disabled states from triggering reconnection.
        /// </summary>
        private bool isReconnectionEnabled;
        private VpnStatistics statistics;
        private ConnectionInfo connectionInfo;

        public VpnConnectionService(VpnWindowsServiceHandler serviceHandler, VpnServiceTcpClient serviceTcpClient, VpnMediator vpnMediator)
        {
            this.serviceHandler = serviceHandler;
            this.serviceTcpClient = serviceTcpClient;

            vpnMediator.VpnStateChanged += VpnMediatorOnVpnStateChanged;
        }

        public event EventHandler<VpnStatisticsChangedEventArgs> StatisticsChanged;
        public event EventHandler<UnsecureDomainBlockedEventArgs> UnsecureDomainBlocked;
        public event EventHandler<UnsafeResourceBlockedEventArgs> UnsafeResourceBlocked;
        public event EventHandler<VpnConnectedEventArgs> Connected;
        public event EventHandler<VpnConnectedEventArgs> ConnectedFailed;
        public event EventHandler<VpnDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Written from the listener task: true on a "connected" event, and false on "disconnected"
        /// or when the service closes the event stream.
        /// </summary>
        public bool IsConnected { get; private set; }

        public VpnStatistics Statistics
        {
            get => statistics;
            private set
            {
                // StatisticsChanged fires only when Equals(value, statistics) is false.
                // ProcessEvent passes a fresh object each time, so whether repeated counts are
                // suppressed depends on VpnStatistics.Equals.
                if (Equals(value, statistics))
                {
                    return;
                }

                statistics = value;
                StatisticsChanged?.Invoke(this, new VpnStatisticsChangedEventArgs(statistics));
            }
        }

        /// <summary>
        /// Unlike Statistics, changing this value raises no event.
        /// </summary>
        public ConnectionInfo ConnectionInfo
        {
            get => connectionInfo;
            private set
            {
                if (Equals(value, connectionInfo))
                {
                    return;
                }

                connectionInfo = value;
            }
        }


        public async Task Disconnect()
        {
            HydraLogger.Trace("Disconnect request");

            // Cleared before the disconnect command so that disabled states reported while it runs
            // do not start a reconnect. The listener is not cancelled here; it stops on the
            // service's "disconnected" event or when the event stream closes.
            isReconnectionEnabled = false;
            await serviceTcpClient.DisconnectAsync().ConfigureAwait(false);
        }

        public async Task<bool> DisableKillSwitch()
        {
            HydraLogger.Trace("Disable kill switch request");

            return await serviceTcpClient.DisableKillSwitchAsync().ConfigureAwait(false);
        }

        public async Task<bool> EnableKillSwitch()
        {
            HydraLogger.Trace("Enable kill switch request");

            return await serviceTcpClient.EnableKillSwitchAsync().ConfigureAwait(false);
        }

        public async Task<bool> BypassProcesses(List<string> bypassProcesses)
        {
            HydraLogger.Trace("Bypass processes request");
            // The joined text is only logged; the list itself is what gets sent. Example:
            // ["a.exe", "b.exe"] builds "a.exe; b.exe; ", and Trim(';', ' ') leaves "a.exe;
            // b.exe". An empty list logs an empty string.
            var processesBuilder = new StringBuilder();
            foreach (var process in bypassProcesses)
            {
                processesBuilder.Append(process);
                processesBuilder.Append("; ");
            }
            var processes = processesBuilder.ToString().Trim(';', ' ');
            HydraLogger.Trace($"Processes for bypass: {processes}");

            return await serviceTcpClient.BypassProcesses(bypassProcesses).ConfigureAwait(false);
        }

        public async Task<bool> InitNetFilter(string driverName)
        {
            HydraLogger.Trace("Init Net Filter request");

            // A failed service start is only logged, so the command still goes out and, if nothing
            // answers, comes back false through SendCommand's failure reply.
            await RunService().ConfigureAwait(false);
            return await serviceTcpClient.InitNetFilter(driverName).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores the parameters, starts the service if needed, then sends the connect command with
        /// its retries. Connected is not raised here; it comes later from the listener when the
        /// service sends a "connected" event.
        /// </summary>
        public async Task<ConnectionInfo> Connect(HydraConfigParams parameters)
        {
            currentConfigParams = parameters;
            await RunService().ConfigureAwait(false);
            var result = await serviceTcpClient.ConnectAsync(parameters).ConfigureAwait(false);
            // Reconnection is armed only when the service accepted the connect.
            isReconnectionEnabled = result.IsSuccess;

            if (result.IsSuccess)
            {
                // result.Port is the events port taken from the service's connect reply.
                StartCheckTask(result.Port);
            }
            else
            {
                HydraLogger.Trace("Hydra VPN connection failed");
                // On failure, ConnectedFailed and then Disconnected are raised, each without error
                // details.
                ConnectedFailed?.Invoke(this, new VpnConnectedEventArgs { Info = new ConnectionInfo() });

                RaiseDisconnectedEvent();
            }

            // On failure the returned info carries ServiceTcpClientNotConnected; on success it
            // carries no error, whatever the later "connected" event says.
            return !result.IsSuccess
                ? new ConnectionInfo {ServiceError = ServiceError.ServiceTcpClientNotConnected}
                : new ConnectionInfo();
        }

        public async Task<bool> ThrottlingEnable()
        {
            HydraLogger.Trace("Enable throttling request");

            return await serviceTcpClient.ThrottlingEnable().ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingDisable()
        {
            HydraLogger.Trace("Disable throttling request");

            return await serviceTcpClient.ThrottlingDisable().ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingSetSpeedLimit(SpeedLimit limit)
        {
            HydraLogger.Trace("Add throttling speed limit request");

            return await serviceTcpClient.ThrottlingSetSpeedLimit(limit).ConfigureAwait(false);
        }

        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public async Task<bool> ThrottlingAddSpeedLimit(SpeedLimit limit)
        {
            HydraLogger.Trace("Add throttling speed limit request");

            return await serviceTcpClient.ThrottlingAddSpeedLimit(limit).ConfigureAwait(false);
        }

        [Obsolete("Use ThrottlingSetSpeedLimit to add or update limits. This method is for backward compatibility.")]
        public async Task<bool> ThrottlingUpdateSpeedLimit(SpeedLimit limit)
        {
            HydraLogger.Trace("Update throttling speed limit request");

            return await serviceTcpClient.ThrottlingUpdateSpeedLimit(limit).ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingClearSpeedLimit(SpeedLimit limit)
        {
            HydraLogger.Trace("Clear assigned process to the throttling speed limit request");

            return await serviceTcpClient.ThrottlingClearSpeedLimit(limit).ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingAddProcess(string processName, SpeedLimit limit)
        {
            HydraLogger.Trace("Add process for throttling request");

            return await serviceTcpClient.ThrottlingAddProcess(processName, limit).ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingRemoveProcess(string processName)
        {
            HydraLogger.Trace("Remove process from throttling request");

            return await serviceTcpClient.ThrottlingRemoveProcess(processName).ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingRemoveAllProcesses()
        {
            HydraLogger.Trace("Remove all processes from throttling request");

            return await serviceTcpClient.ThrottlingRemoveAllProcesses().ConfigureAwait(false);
        }

        public async Task<bool> ThrottlingConfigure(ThrottlingConfiguration config)
        {
            HydraLogger.Trace("Configure throttling request");

            return await serviceTcpClient.ThrottlingConfigure(config).ConfigureAwait(false);
        }

        /// <summary>
        /// Splits one received buffer, after the incomplete event left from the previous one, into
        /// JSON events. Trailing zero bytes from the fixed-size buffer are dropped first. Each
        /// event ends at the next "}", so events must be flat objects: a nested object or array of
        /// objects would be split early. Example: `{"a":1}{"b":2}{"c"` gives two entries and
        /// leaves `{"c"` in rest.
        /// </summary>
        private static IEnumerable<string> GetEvents(byte[] data, ref string rest)
        {
            // FindLastIndex gives -1 for an all-zero buffer, so len is 0. If the last non-zero
            // byte is at index 9, len is 10. Zero bytes before the last non-zero byte stay in
            // place.
            var len = Array.FindLastIndex(data, x => x != 0) + 1;
            Array.Resize(ref data, len);
            var lst = new List<string>();
            var json = rest + System.Text.Encoding.UTF8.GetString(data);
            while (json.Length > 0)
            {
                var index = json.IndexOf("}", StringComparison.Ordinal);
                if (index < 0)
                {
                    break;
                }

                var entry = json.Substring(0, index + 1);
                lst.Add(entry);

                json = json.Remove(0, index + 1);
            }

            // Whatever follows the last "}" is kept for the next call; the caller holds it in a
            // local variable across reads.
            rest = json;
            return lst;
        }

        /// <summary>
        /// Runs on whichever thread raises VpnMediator.VpnStateChanged, including states raised by
        /// this class's own Connect and Disconnect calls.
        /// </summary>
        private async void VpnMediatorOnVpnStateChanged(object sender, VpnStateChangedEventArgs vpnStateChangedEventArgs)
        {
            // HasFlag is true when every bit of the new state is also set in VpnDisabledState, so
            // only disabled states pass. Nothing happens unless a successful connect armed
            // reconnection and the service is still running.
            if (!VpnState.VpnDisabledState.HasFlag(vpnStateChangedEventArgs.State) ||
                !isReconnectionEnabled ||
                !serviceHandler.IsRunning())
            {
                return;
            }

            // Cleared before awaiting, so states raised during the disconnect and reconnect below
            // return at the check above instead of starting another cycle. Connect re-arms it only
            // if the reconnect succeeds.
            isReconnectionEnabled = false;
            await Disconnect().ConfigureAwait(false);

            if (currentConfigParams != null)
            {
                await Connect(currentConfigParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts the service only when it is not running. A failed start is logged rather than
        /// thrown, and callers go on to send their command anyway.
        /// </summary>
        private async Task RunService()
        {
            if (!serviceHandler.IsRunning())
            {
                if (!await serviceHandler.StartAsync().ConfigureAwait(false))
                {
                    HydraLogger.Error("Unable to start hydra service! Please reinstall hydra service and try again.");
                }
            }
        }

        private void RaiseDisconnectedEvent()
        {
            HydraLogger.Trace("Hydra VPN disconnected");
            // Carries a default VpnError with no code set, unlike the error built for the
            // "disconnected" event.
            Disconnected?.Invoke(this, new VpnDisconnectedEventArgs(new VpnError()));
        }

        private void RaiseConnectedEvent()
        {
            HydraLogger.Trace("Hydra VPN connected");

            Connected?.Invoke(this, new VpnConnectedEventArgs { Info = new ConnectionInfo() });
        }

        /// <summary>
        /// Starts the listener on the events port. The token source is created first because the
        /// task and ProcessEvent read it through the field; if it is already cancelled when
        /// StartNew runs, the task does not start.
        /// </summary>
        private void StartCheckTask(int port)
        {
            checkCancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                checkCancellationTokenSource.Token.ThrowIfCancellationRequested();

                using (var client = new TcpClient())
                {
                    NetworkStream stream = null;
                    try
                    {
                        // Connects synchronously on the task's thread. A SocketException raises
                        // Disconnected and leaves stream null, which ends the task.
                        client.Connect(IPAddress.Loopback, port);
                        stream = client.GetStream();
                    }
                    catch (SocketException e)
                    {
                        HydraLogger.Error($"Socket error", e);
                        RaiseDisconnectedEvent();
                    }

                    if (stream == null)
                    {
                        return;
                    }

                    // Holds the incomplete tail of an event between reads; GetEvents updates it
                    // through ref.
                    var rest = string.Empty;
                    while (true)
                    {
                        try
                        {
                            // A new buffer for each read, sized to the socket's receive buffer;
                            // bytes that are not filled stay zero.
                            var data = new byte[client.ReceiveBufferSize];
                            // The byte count from Read is used only to see the service close the
                            // connection; GetEvents trims trailing zeros instead.
                            if (stream.Read(data, 0, data.Length) == 0)
                            {
                                IsConnected = false;
                                RaiseDisconnectedEvent();
                                return;
                            }

                            // Events are handled in order on this task, so every event raised from
                            // ProcessEvent fires on the listener thread.
                            foreach (var currentEvent in GetEvents(data, ref rest))
                            {
                                ProcessEvent(currentEvent);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any read or event-handling failure, such as malformed JSON or a
                            // missing field, closes the socket and ends the loop; no Disconnected
                            // event is raised on this path.
                            HydraLogger.Error($"Closing tcp client", e);
                            client.Close();
                            return;
                        }

                        // Set by a "disconnected" event in the batch just handled. Closing the
                        // client makes the next Read throw, and the catch above ends the loop.
                        if (checkCancellationTokenSource.IsCancellationRequested)
                        {
                            HydraLogger.Trace("Closing tcp client because task is cancelled");
                            client.Close();
                        }
                    }
                }
            }, checkCancellationTokenSource.Token);
        }

        private void ProcessEvent(string currentEvent)
        {
            // JObject.Parse throws on anything that is not a complete object, and a missing "name"
            // makes ToObject throw. Both reach the listener's catch, which closes the connection.
            var eventObject = JObject.Parse(currentEvent);
            var eventName = eventObject["name"].ToObject<string>();

            // Statistics events are not traced; all other events are logged raw.
            if (eventName != "statistics")
            {
                HydraLogger.Trace("Received event from service: {0}", currentEvent);
            }

            // Event names that match no case fall through the switch without effect.
            switch (eventName)
            {
                case "connected":
                    {
                        IsConnected = true;
                        RaiseConnectedEvent();
                        break;
                    }
                case "fireshieldblock":
                    {
                        var domainsBlockedCount = eventObject["domainsBlockedCount"].ToObject<long>();
                        UnsecureDomainBlocked?.Invoke(this, new UnsecureDomainBlockedEventArgs(domainsBlockedCount));
                        break;
                    }
                case "statistics":
                    {
                        var bytesReceived = eventObject["bytesReceived"].ToObject<long>();
                        var bytesSent = eventObject["bytesSent"].ToObject<long>();
                        // Assigning through the property raises StatisticsChanged when the value
                        // counts as changed.
                        Statistics = new VpnStatistics {BytesSent = bytesSent, BytesReceived = bytesReceived};
                        break;
                    }
                case "disconnected":
                    {
                        // Read before any state changes, so an event without errorCode throws with
                        // IsConnected untouched.
                        var errorCode = eventObject["errorCode"].ToObject<int>();

                        IsConnected = false;
                        // Cancelling makes the listener close its socket after the current batch.
                        checkCancellationTokenSource.Cancel();
                        Disconnected?.Invoke(this,
                            new VpnDisconnectedEventArgs(new VpnError {Code = errorCode}));

                        break;
                    }
                case "fireshieldunsaferesourceblock":
                    {
                        // Every listed field must be present; a missing one throws before
                        // UnsafeResourceBlocked fires, which ends the listener.
                        var unsafeResourceBlockedEventArgs = new UnsafeResourceBlockedEventArgs(
                            eventObject["resource"].ToObject<string>(),
                            eventObject["proto"].ToObject<int>(),
                            eventObject["port"].ToObject<int>(),
                            eventObject["type"].ToObject<HydraResourceType>(),
                            eventObject["categoryLabel"].ToObject<string>(),
                            eventObject["categoryId"].ToObject<int>(),
                            eventObject["sources"].ToObject<List<string>>(),
                            eventObject["sourcesLength"].ToObject<int>(),
                            eventObject["customLabels"].ToObject<List<string>>(),
                            eventObject["customLabelsLength"].ToObject<int>(),
                            eventObject["action"].ToObject<HydraResourceAction>());
                        UnsafeResourceBlocked?.Invoke(this, unsafeResourceBlockedEventArgs);
                        break;
                    }
            }
        }
    }
}
