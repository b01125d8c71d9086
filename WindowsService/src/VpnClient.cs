using System;
using System.Threading;
using System.Threading.Tasks;
using Hydra.Sdk.Windows.Logger;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Interop;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.ExtProc.Hydra;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Modules;
using WindowsService.Foundation.Vpn.Hydra;

namespace WindowsService
{
    /// <summary>
    /// Runs one tunnel at a time in the engine process and relays the engine's state, traffic and
    /// fireshield callbacks as events; also switches the kill switch on the packet filter and, for
    /// the session, permits the tunnel's virtual adapter through it.
    /// </summary>
    internal class VpnClient
    {
        /// <summary>
        /// Virtual adapters the engine may use for the tunnel.
        /// </summary>
        private static readonly string[] SupportedAdapters = { "tap0901", "aftap0901" };

        private readonly IHydraLauncher launcher;
        private readonly IFirewall firewall;
        private readonly IKillSwitchFirewallModule killSwitchModule;
        private readonly IHydraConsumeFirewallRules firewallRules;

        private MelraDor melraDor;
        private IDisposable adapterPermit;
        private OperationalState state;
        private OperationalError lastError;

        public VpnClient(IHydraLauncher launcher, IFirewall firewall, IKillSwitchFirewallModule killSwitchModule,
                         IHydraConsumeFirewallRules firewallRules)
        {
            this.launcher = launcher;
            this.firewall = firewall;
            this.killSwitchModule = killSwitchModule;
            this.firewallRules = firewallRules;
        }

        public event EventHandler Connected;

        /// <summary>
        /// Carries the engine's last error, or its exit code when it ended on its own.
        /// </summary>
        public event EventHandler<ValueEventArgs<int>> Disconnected;

        public event EventHandler<ValueEventArgs<TrafficCounters>> StatisticsChanged;

        public event EventHandler<ValueEventArgs<long>> FireshieldDomainBlocked;

        public event EventHandler<ValueEventArgs<UnsafeBlockedResource>> FireshieldUnsafeResourceBlocked;

        /// <summary>
        /// Launches the engine and starts the tunnel with the given configuration, after stopping
        /// an engine still running. The kill switch, when asked for, is switched on first, so it
        /// stays on if the launch fails. Any failure after launch stops the engine again before the
        /// exception leaves.
        /// </summary>
        public async Task Connect(string config, bool enableLogging, bool killSwitchEnabled)
        {
            HydraLogger.Trace("Connect request, kill switch: {0}", killSwitchEnabled);
            await Disconnect().ConfigureAwait(false);

            if (killSwitchEnabled)
            {
                EnableKillSwitch();
            }

            try
            {
                var engine = melraDor = await MelraDor.Connect(launcher, TimeSpan.Zero, enableLogging).ConfigureAwait(false);
                state = OperationalState.Idle;
                lastError = OperationalError.None;
                engine.StateChanged += MelraDorOnStateChanged;
                engine.ErrorOccurred += MelraDorOnErrorOccurred;
                engine.Exited += MelraDorOnExited;
                engine.TrafficChanged += (sender, e) => StatisticsChanged?.Invoke(this, e);
                engine.FireshieldDomainBlocked += (sender, e) => FireshieldDomainBlocked?.Invoke(this, e);
                engine.FireshieldUnsafeResourceBlocked += (sender, e) => FireshieldUnsafeResourceBlocked?.Invoke(this, e);

                engine.AssignIsolatedStoragePath(launcher.GetIsolatedStoragePath());
                engine.AssignConfiguration(config);
                var device = engine.InitNetworkDevice(NetworkDevice.TunTap, SupportedAdapters);
                if (device.VirtualAdapterIndex.HasValue)
                {
                    adapterPermit = firewallRules.PermitNetworkAdapter(new NetworkInterfaceIndex(device.VirtualAdapterIndex.Value));
                }

                engine.EnableAuditTraffic(true);
                engine.EnableFireshieldDomainBlocked(true);
                engine.Start();
            }
            catch (Exception ex)
            {
                HydraLogger.Error("Failed to start the tunnel", ex);
                await Disconnect().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Stops the engine if one is running, then withdraws the permit of its adapter; otherwise
        /// does nothing. Of two calls at once, only one gets the engine.
        /// </summary>
        public async Task Disconnect()
        {
            var engine = Interlocked.Exchange(ref melraDor, null);
            if (engine == null)
            {
                return;
            }

            HydraLogger.Trace("Stopping the engine");
            await engine.Stop(0).ConfigureAwait(false);
            engine.Dispose();
            Interlocked.Exchange(ref adapterPermit, null)?.Dispose();
        }

        /// <summary>
        /// The packet filter is brought up with the first use, with the driver name set by
        /// initNetFilter.
        /// </summary>
        public void EnableKillSwitch()
        {
            HydraLogger.Trace("Enable kill switch");
            if (!firewall.IsActive)
            {
                firewall.Initialize();
            }

            killSwitchModule.Enable();
        }

        /// <summary>
        /// Only a kill switch that is on is switched off; before the first use the packet filter
        /// is not up.
        /// </summary>
        public void DisableKillSwitch()
        {
            HydraLogger.Trace("Disable kill switch");
            if (killSwitchModule.State == State.Active)
            {
                killSwitchModule.Disable();
            }
        }

        private void MelraDorOnStateChanged(object sender, ValueEventArgs<OperationalState> e)
        {
            state = e.Value;
            HydraLogger.Trace("Engine state: {0}", state);
            if (state == OperationalState.Connected)
            {
                Connected?.Invoke(this, System.EventArgs.Empty);
            }
            else if (state == OperationalState.Disconnected)
            {
                Disconnected?.Invoke(this, new ValueEventArgs<int>((int)lastError));
            }
        }

        private void MelraDorOnErrorOccurred(object sender, ValueEventArgs<OperationalError> e)
        {
            HydraLogger.Trace("Engine error: {0}", e.Value);
            lastError = e.Value;
        }

        /// <summary>
        /// An engine that ends without reporting the disconnected state is reported here.
        /// </summary>
        private void MelraDorOnExited(object sender, ValueEventArgs<int> e)
        {
            HydraLogger.Trace("Engine exited with code {0}", e.Value);
            if (state != OperationalState.Disconnected)
            {
                state = OperationalState.Disconnected;
                Disconnected?.Invoke(this, new ValueEventArgs<int>(e.Value));
            }
        }
    }
}
