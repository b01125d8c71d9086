/*
 * Drives a MelraDor engine process. InitializeAndStartAsync finds the hydra.exe for the OS bitness
 * beside the assembly, connects to it, sets temp storage and an optional certificate, then calls
 * ConfigureAndStart. ConfigureAndStart fills in the modules.tranceport section of the JSON config,
 * hands the config over, sets up a TAP device and starts the engine. Engine state changes become
 * Connected and Disconnected events. On connecting, a once-a-second poll feeds BytesCountChanged,
 * and a background wait for connection info raises ConnectedServerChanged. Every method uses
 * Melrador, so InitializeAndStartAsync must run first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.ExtProc.Hydra;
using HCI = Foundation.ExtProc.Hydra.ConnectionInfo;
using Hydra.Sdk.Vpn2.Common;
using Hydra.Sdk.Vpn2.Config;
using Hydra.Sdk.Vpn2.Server;
using Hydra.Sdk.Vpn2.Service;
using Hydra.Sdk.Vpn2.Service.EventsHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Hydra.Sdk.Vpn2.HydraExecutable
{
    public class HydraExecutor
    {
        private const string HydraExecutable = "hydra.exe";
        internal static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        internal HydraExecutor()
        {
        }

        internal MelraDor Melrador { get; private set; }
        /// <summary>
        /// CalculateTraffic sets this on the first Connected state and Disconnect clears it. It
        /// keeps a second poll loop from starting and also tells the running loop to stop.
        /// </summary>
        internal bool IsStarted { get; private set; }

        public event EventHandler<VpnConnectedServerEventArgs> ConnectedServerChanged;
        public event EventHandler<VpnConnectedEventArgs> Connected;
        public event EventHandler<VpnDisconnectedEventArgs> Disconnected;
        public event EventHandler<BytesCountChangedEventArgs> BytesCountChanged;

        public Task InitializeAndStartAsync(string config, HydraConfigParams parameters)
        {
            // The work runs on a thread-pool thread, so the blocking .Result waits there and not
            // on the caller. Exceptions from the engine connect or from ConfigureAndStart fault
            // the returned Task.
            return Task.Run(() =>
            {
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The OS bitness picks the folder, not the process bitness. On 64-bit Windows the
                // path becomes <assembly dir>\HydraExecutable\x64bit\hydra.exe.
                var executableFolder = Path.Combine("HydraExecutable", Environment.Is64BitOperatingSystem ? "x64bit" : "x32bit");
                dir = Path.Combine(dir, executableFolder, HydraExecutable);
                Logger.Info("Hydra path = {0}", dir);
                Melrador = MelraDor.Connect(dir).Result;
                Melrador.AssignIsolatedStoragePath(Path.GetTempPath());
                if (parameters.IsWithCertificate)
                {
                    Melrador.AssignPemCertificate(parameters.Certificate);
                }
                ConfigureAndStart(config);
            });
        }

        public void ConfigureAndStart(string configFile)
        {
            // Malformed JSON throws here, before anything reaches the engine. The dotted path
            // reads the tranceport object under modules.
            var json = JObject.Parse(configFile);
            var transport = json.SelectToken("modules.tranceport");

            if (transport == null)
            {
                throw new InvalidOperationException("Configuration file is missing modules.tranceport section");
            }

            var hash = transport["hash"];
            // A missing hash gets a fixed default. Writing it back keeps the config sent to the
            // engine and the auth string on the same value.
            var hashStr = hash == null ? "I00000000000000000000000000000001" : hash.Value<string>();
            transport["hash"] = hashStr;

            // The auth string is built from the hash, any address on port 443, the product
            // version, an empty attempt id and the country "XX". It is used only when the config
            // has none.
            var authStr = new ConnectionStringBuilder(
                hashStr,
                new IPEndPoint(IPAddress.Any, 443),
                SystemExtensions.GetProductVersion(Assembly.GetExecutingAssembly()))
                .ConnectionAttemptId(Guid.Empty)
                .RequestedCountry("XX")
                .ToString();

            // An absent or empty auth_string gets the built string.
            if (string.IsNullOrEmpty((string)transport["auth_string"]))
            {
                transport["auth_string"] = authStr;
            }

            // The config is sent as single-line JSON. Handlers are attached before Start, so state
            // changes raised by Start reach them.
            Melrador.AssignConfiguration(json.ToString(Formatting.None));
            Melrador.InitNetworkDevice(NetworkDevice.Tap, "tap0901", "aftap0901");
            Melrador.StateChanged += HandleMelraDorStateChanged;
            Melrador.ErrorOccurred += HandleMelraDorErrorOccurred;
            Melrador.Start();
        }

        public async void Disconnect()
        {
            // Disconnect is async void, so callers get control back at this await. IsStarted is
            // cleared and the handlers are removed only after Stop completes.
            await Melrador.Stop(0);
            IsStarted = false;
            Melrador.StateChanged -= HandleMelraDorStateChanged;
            Melrador.ErrorOccurred -= HandleMelraDorErrorOccurred;
        }

        private void CalculateTraffic()
        {
            // The loop polls once a second until Disconnect clears IsStarted; an engine that
            // connects again keeps the loop that runs.
            if (IsStarted)
                return;
            IsStarted = true;
            Task.Run(async () =>
            {
                while (IsStarted)
                {
                    // The engine's Rx count becomes BytesIn and its Tx count becomes BytesOut.
                    var result = Melrador.QueryTrafficCounters();
                    BytesCountChanged?.Invoke(this, new BytesCountChangedEventArgs(result.Rx, result.Tx));
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            });
        }

        private void RaiseConnectedServerChanged()
        {
            Task.Run(async () =>
            {
                // This polls every 100 ms for up to 5 s. If only failures are reported, or nothing
                // at all, no address is found and no event is raised.
                var connInfo = await WaitConnectionInfo(100, 5000);
                if (connInfo.Connected == null)
                {
                    return;
                }
                IPAddress ipAddress = null;
                var connectedDomain = connInfo.Connected.FirstOrDefault();
                if (connectedDomain?.Addresses != null && connectedDomain.Addresses.Any())
                {
                    ipAddress = connectedDomain.Addresses.FirstOrDefault();
                }

                if (ipAddress == null) return;

                ConnectedServerChanged?.Invoke(this,
                    new VpnConnectedServerEventArgs {Info = new Service.ConnectionInfo(ipAddress)});
            });
        }

        /// <summary>
        /// Returns as soon as either the Connected or the Failed list is non-empty. Otherwise it
        /// returns the last query after the timeout. With interval 100 and timeout 5000, waited
        /// runs 0, 100 … 4900, so there are at most 50 queries.
        /// </summary>
        private async Task<HCI> WaitConnectionInfo(int interval, int timeout)
        {
            HCI connectionInfo = default(HCI);
            var waited = 0;

            while (waited < timeout)
            {
                connectionInfo = Melrador.QueryConnectionInfo();

                if ((connectionInfo.Connected != null && connectionInfo.Connected.Any()) ||
                    (connectionInfo.Failed != null && connectionInfo.Failed.Any()))
                {
                    return connectionInfo;
                }

                await Task.Delay(interval);

                waited += interval;
            }

            return connectionInfo;
        }

        private void HandleMelraDorStateChanged(object sender, ValueEventArgs<OperationalState> args)
        {
            Logger.Info("af vpn statechanged");
            if (args.Value == OperationalState.Connected)
            {
                Logger.Info("af vpn connected");
                // Connected is raised on a separate task, so this handler goes on to start the
                // traffic poll without waiting for subscribers.
                Task.Run(async () =>
                {
                    Connected?.Invoke(this, new VpnConnectedEventArgs() {Info = new Service.ConnectionInfo()});
                });
                CalculateTraffic();
                RaiseConnectedServerChanged();
            }

            if (args.Value == OperationalState.Disconnected)
            {
                Logger.Info("af vpn disconnected");
                // Unlike Connected, this is raised inline, with a VpnError that has its default
                // category and code 0.
                Disconnected?.Invoke(this, new VpnDisconnectedEventArgs(new Service.ErrorHandling.VpnError()));
            }
        }

        private void HandleMelraDorErrorOccurred(object sender, ValueEventArgs<OperationalError> args)
        {
            // The sender is cast to MelraDor. The queried connection info is only logged at debug
            // level, and its return value is dropped.
            var melrador = (MelraDor) sender;
            Logger.Error("Error {0}", args.Value);
            GetConnectionInfo(melrador);
        }

        private static HCI GetConnectionInfo(MelraDor melrador)
        {
            var info = melrador.QueryConnectionInfo();
            Logger.Debug("Connection Info = {0}", info);
            return info;
        }
    }
}
