/*
 * Public VPN client built on the shared executor, config and server it resolves from the
 * container. Connect starts the management server to get a port, builds the config with that port,
 * gives it to the server and launches the engine through the executor. A failure there removes the
 * subscriptions, stops the server and raises Disconnected. State arrives by two routes: the
 * executor's events and the server's STATE lines. Both set IsConnected and re-raise, and byte
 * counts from both feed Statistics.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Hydra.Sdk.Common.Enum;
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Common.Logger;
using Hydra.Sdk.Common.Provider;
using Hydra.Sdk.Vpn2.Config;
using Hydra.Sdk.Vpn2.HydraExecutable;
using Hydra.Sdk.Vpn2.Server;
using Hydra.Sdk.Vpn2.Service.ErrorHandling;
using Hydra.Sdk.Vpn2.Service.EventsHandling;

namespace Hydra.Sdk.Vpn2.Service
{
    internal class VpnClient : IHydraVpnClient, IVpnClient
    {
        #region private-fields
        private readonly HydraConfig hydraConfig;
        private readonly HydraExecutor hydraExecutor;
        private readonly HydraServer hydraServer;

        private Process hydraProcess;
        #endregion

        #region c'trs
        /// <summary>
        /// The resolves depend on Bootstrap's registrations. Subscriptions made here last for the
        /// client's lifetime, unlike the Connected and Disconnected handlers that Connect adds and
        /// removes.
        /// </summary>
        public VpnClient()
        {
            hydraExecutor = HydraIoc.Container.Resolve<HydraExecutor>();
            hydraConfig = HydraIoc.Container.Resolve<HydraConfig>();
            hydraServer = HydraIoc.Container.Resolve<HydraServer>();

            SubscribeToStatisticsChanged();
            SubscribeToStateChanged();
            SubscribeToServerChanged();
        }
        #endregion

        #region events
        public event EventHandler<VpnConnectedEventArgs> Connected;

        public event EventHandler<VpnDisconnectedEventArgs> Disconnected;

        public event EventHandler<VpnStatisticsChangedEventArgs> StatisticsChanged;

        public event EventHandler<VpnConnectedServerEventArgs> ConnectedServerChanged;
        #endregion

        #region properties
        public bool IsConnected { get; private set; }

        public VpnStatistics Statistics { get; private set; }
        #endregion

        #region api
        public async Task<ConnectionInfo> Connect(HydraConfigParams parameters)
        {
            // A port of 0 or less is logged as 443. The log does not change parameters.
            HydraLogger.Trace($"Attempting to connect to {parameters.DestinationIp}:{(parameters.DestinationPort > 0 ? parameters.DestinationPort : 443)}");
            try
            {
                // Handlers of an earlier Connect that no Disconnect removed are not added twice.
                hydraExecutor.Connected -= HydraExecutorOnConnected;
                hydraExecutor.Disconnected -= HydraExecutorOnDisconnected;
                hydraExecutor.Connected += HydraExecutorOnConnected;
                hydraExecutor.Disconnected += HydraExecutorOnDisconnected;

                // Run returns at its first await with Port already set. The port goes into
                // parameters before GetHydraConfig reads them, and the server gets the
                // configuration before the engine starts.
                hydraServer.Run();
                var managementPort = hydraServer.Port;

                parameters.ManagementPort = managementPort;
                    
                var configuration = hydraConfig.GetHydraConfig(parameters);
                hydraServer.Configuration = configuration;

                await hydraExecutor.InitializeAndStartAsync(configuration, parameters).ConfigureAwait(false);

                // Success returns an empty ConnectionInfo. The actual connection is reported later
                // through the Connected event.
                return new ConnectionInfo();
            }
            catch (Exception exception)
            {
                HydraLogger.Error("Exception while launching hydra", exception);

                hydraExecutor.Connected -= HydraExecutorOnConnected;
                hydraExecutor.Disconnected -= HydraExecutorOnDisconnected;
                hydraServer.Stop();

                Disconnected?.Invoke(
                    this,
                    new VpnDisconnectedEventArgs(
                        new VpnError {Category = VpnErrorCategory.Generic}));

                // Failures are returned, not thrown, so callers must check ConnectionException.
                return new ConnectionInfo {ConnectionException = exception, ServiceError = default(ServiceError)};
            }
        }

        public Task<ConnectionInfo> Connect(string destination)
        {
            return Connect(new HydraConfigParams {DestinationIp = destination, DestinationPort = 443});
        }

        public async Task Disconnect()
        {
            HydraLogger.Trace("Disconnect request");
            // hydraExecutor.Disconnect is async void, so this task continues before the engine has
            // finished stopping.
            await Task.Factory.StartNew(() =>
            {

                IsConnected = false;

                hydraExecutor.Disconnect();

                hydraExecutor.Connected -= HydraExecutorOnConnected;
                hydraExecutor.Disconnected -= HydraExecutorOnDisconnected;

                hydraServer.Stop();
                // The named exit event is tried first. Kill is used only when signalling fails and
                // a live process is held.
                if (!SignalExitEvent())
                    if (hydraProcess != null && !hydraProcess.HasExited)
                        hydraProcess.Kill();

                hydraProcess = null;

                // This raises Disconnected even when the executor has already raised its own.
                Disconnected?.Invoke(this, new VpnDisconnectedEventArgs(new VpnError()));
            });
        }
        #endregion

        #region event handling
        private void HydraExecutorOnDisconnected(object o, VpnDisconnectedEventArgs vpnDisconnectedEventArgs)
        {
            IsConnected = false;

            Disconnected?.Invoke(this, vpnDisconnectedEventArgs);
        }

        private void HydraExecutorOnConnected(object o, VpnConnectedEventArgs vpnConnectedEventArgs)
        {
            IsConnected = true;

            Connected?.Invoke(this, vpnConnectedEventArgs);
        }

        private void SubscribeToStateChanged()
        {
            // The handler is an async lambda, so the server's Invoke returns at the await in the
            // "exiting" case.
            hydraServer.StateChanged += async (sender, args) =>
            {
                // Other states (the engine's steps before it connects) are only traced.
                switch (args.State.ToLowerInvariant())
                {
                    case "connected":
                        HydraLogger.Trace("Hydra VPN connected");
                        IsConnected = true;

                        Connected?.Invoke(this, new VpnConnectedEventArgs {Info = new ConnectionInfo()});
                        break;
                    case "exiting":
                        HydraLogger.Trace("Hydra VPN disconnected");
                        // Disconnect already raises Disconnected with an empty error. The raise
                        // after it carries the Generic category, so subscribers see two events.
                        await Disconnect();

                        Disconnected?.Invoke(this, new VpnDisconnectedEventArgs(new VpnError
                        {
                            Category = VpnErrorCategory.Generic,
                            Code = 0
                        }));
                        break;
                    default:
                        HydraLogger.Trace($"Hydra VPN state {args.State}");
                        break;
                }
            };
        }

        private void SubscribeToStatisticsChanged()
        {
            // Both sources share one handler, so Statistics holds whichever source reported last.
            hydraServer.BytesCountChanged += HydraExecutorBytesCountChanged;
            hydraExecutor.BytesCountChanged += HydraExecutorBytesCountChanged;
        }

        private void SubscribeToServerChanged()
        {
            hydraExecutor.ConnectedServerChanged += HydraExecutorConnectedServerChanged;
        }

        private void HydraExecutorConnectedServerChanged(object sender, VpnConnectedServerEventArgs e)
        {
            ConnectedServerChanged?.Invoke(this, e);
        }

        private void HydraExecutorBytesCountChanged(object sender, BytesCountChangedEventArgs args)
        {
            // Statistics and the event argument are separate instances holding the same values.
            Statistics = new VpnStatistics {BytesSent = args.BytesOut, BytesReceived = args.BytesIn};

            StatisticsChanged?.Invoke(this,
                new VpnStatisticsChangedEventArgs(new VpnStatistics
                {
                    BytesSent = args.BytesOut,
                    BytesReceived = args.BytesIn
                }));
        }

        /// <summary>
        /// Returns true only when the named event from IExitEventNameProvider exists and Set
        /// succeeds. Any exception, such as a missing event or a null name, yields false.
        /// </summary>
        private static bool SignalExitEvent()
        {
            var exitEventNameProvider = HydraIoc.Container.Resolve<IExitEventNameProvider>();
            try
            {
                using (var eventWaitHandle = System.Threading.EventWaitHandle.OpenExisting(exitEventNameProvider.ExitEventName))
                {
                    return eventWaitHandle.Set();
                }
            }
            catch
            { 
                return false;
            }
        }
        #endregion
    }
}
