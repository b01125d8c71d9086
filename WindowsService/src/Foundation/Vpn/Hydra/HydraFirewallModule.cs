using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Hydra.Sdk.Windows.Logger;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Modules;
using WindowsService.Foundation.Firewall.Rules;
using WindowsService.Foundation.Networking;

namespace WindowsService.Foundation.Vpn.Hydra
{
    /// <summary>
    /// Lets the tunnel's traffic through the firewall: each permit is a set of allow rules, which
    /// the firewall places ahead of the kill switch's block rule. Permits made before the firewall
    /// is up take effect when it comes up.
    /// </summary>
    internal sealed class HydraFirewallModule : IHydraConsumeFirewallRules
    {
        private readonly INetworkInterfaceCatalog networkInterfaceCatalog;
        private readonly object locker = new object();

        /// <summary>
        /// Each permit with the key that withdraws it. Its rules are built again on every update,
        /// so an adapter's addresses are read as they are then.
        /// </summary>
        private readonly List<KeyValuePair<object, Func<IEnumerable<FilteringRule>>>> permits =
            new List<KeyValuePair<object, Func<IEnumerable<FilteringRule>>>>();

        private IFirewallModuleContext moduleContext;
        private FilteringRule[] filteringRules = new FilteringRule[0];

        public HydraFirewallModule(INetworkInterfaceCatalog networkInterfaceCatalog)
        {
            this.networkInterfaceCatalog = networkInterfaceCatalog;
            // The tunnel's adapter gets its addresses once the tunnel is up, after it was permitted.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        public event EventHandler<ModuleStateChangedArgs> StateChanged;

        public State State { get; private set; }

        public IReadOnlyCollection<FilteringRule> FilteringRules => filteringRules;

        public IReadOnlyCollection<BindingRule> BindingRules => new BindingRule[0];

        public void Initialize(IFirewallModuleContext moduleContext)
        {
            lock (locker)
            {
                this.moduleContext = moduleContext;
                Update();
            }
        }

        public void Cleanup()
        {
            filteringRules = new FilteringRule[0];
            SetState(State.Inactive);
        }

        /// <summary>
        /// Allows the traffic whose local address is one of the adapter's unicast addresses.
        /// </summary>
        public IDisposable PermitNetworkAdapter(NetworkInterfaceIndex networkAdapterIndex)
        {
            return Permit(new object(), () =>
            {
                if (!networkInterfaceCatalog.TryGetNetworkInterface(networkAdapterIndex, out var adapter))
                {
                    HydraLogger.Trace("Permitted adapter {0} not found", (int)networkAdapterIndex);
                    return Enumerable.Empty<FilteringRule>();
                }

                return adapter.GetIpAddresses().Select(x =>
                    moduleContext.CreateFilteringRule($"Hydra: allow adapter {(int)networkAdapterIndex} address {x.Address}")
                        .WithDirection(FilteringRuleDirection.Both)
                        .WithAddressFamily(x.Address.AddressFamily)
                        .WithLocalIPAddress(x.Address)
                        .WithFilteringFlags(FilteringFlags.Allow)
                        .Build());
            });
        }

        public IDisposable PermitProcess(string path)
        {
            return Permit(new object(), () => new[]
            {
                moduleContext.CreateFilteringRule("Hydra: allow process " + path)
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithProcessName(path)
                    .WithFilteringFlags(FilteringFlags.Allow)
                    .Build()
            });
        }

        /// <summary>
        /// An end that is not known (any address, port 0) is left out of the rule.
        /// </summary>
        public void PermitSocket(SocketInfo socketInfo)
        {
            Permit(SocketKey(socketInfo), () =>
            {
                var local = socketInfo.LocalEndPoint;
                var remote = socketInfo.RemoteEndPoint;
                var rule = moduleContext.CreateFilteringRule($"Hydra: allow socket {local} {remote} {socketInfo.Protocol}")
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithProtocol(socketInfo.Protocol)
                    .WithFilteringFlags(FilteringFlags.Allow);
                if (!local.Address.IsAny())
                {
                    rule.WithAddressFamily(local.AddressFamily).WithLocalIPAddress(local.Address);
                }

                if (local.Port != 0)
                {
                    rule.WithLocalPort(local.Port);
                }

                if (!remote.Address.IsAny())
                {
                    rule.WithAddressFamily(remote.AddressFamily).WithRemoteIPAddress(remote.Address);
                }

                if (remote.Port != 0)
                {
                    rule.WithRemotePort(remote.Port);
                }

                return new[] { rule.Build() };
            });
        }

        /// <summary>
        /// Withdraws the permit of a socket with the same endpoints and protocol.
        /// </summary>
        public void ForbidSocket(SocketInfo socketInfo)
        {
            Withdraw(SocketKey(socketInfo));
        }

        private static object SocketKey(SocketInfo socketInfo)
        {
            return Tuple.Create(socketInfo.LocalEndPoint, socketInfo.RemoteEndPoint, socketInfo.Protocol);
        }

        private IDisposable Permit(object key, Func<IEnumerable<FilteringRule>> rules)
        {
            lock (locker)
            {
                permits.Add(new KeyValuePair<object, Func<IEnumerable<FilteringRule>>>(key, rules));
                Update();
            }

            return Disposable.Create(() => Withdraw(key));
        }

        private void Withdraw(object key)
        {
            lock (locker)
            {
                permits.RemoveAll(x => Equals(x.Key, key));
                Update();
            }
        }

        /// <summary>
        /// Called under the lock. Until the firewall is up there is no context to build rules with.
        /// </summary>
        private void Update()
        {
            if (moduleContext == null)
            {
                return;
            }

            filteringRules = permits.SelectMany(x => x.Value()).ToArray();
            SetState(permits.Count > 0 ? State.Active : State.Inactive);
            moduleContext.UpdateRules();
        }

        /// <summary>
        /// Raised on a thread of the system's, so a failure is only logged.
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                lock (locker)
                {
                    if (State == State.Active)
                    {
                        Update();
                    }
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Error("Failed to update the permitted adapters' rules", ex);
            }
        }

        /// <summary>
        /// StateChanged is raised only when the state really changes.
        /// </summary>
        private void SetState(State state)
        {
            if (State == state)
            {
                return;
            }

            State = state;
            StateChanged?.Invoke(this, new ModuleStateChangedArgs(state));
        }
    }
}
