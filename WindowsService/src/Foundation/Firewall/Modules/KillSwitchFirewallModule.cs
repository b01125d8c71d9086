/*
 * Enable replaces the module's rule array with four rules built through the context, and Disable
 * replaces it with an empty one; each then sets the state and calls moduleContext.UpdateRules so
 * the new set is pushed. Initialize must run first, since moduleContext stays null until then and
 * Enable or Disable would throw. The NetfilterSdkCritical attribute makes Firewall raise
 * CriticalModuleActivated when this module turns Active.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Hydra.Sdk.Windows.Logger;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Rules;
using WindowsService.Foundation.Vpn.Hydra;

namespace WindowsService.Foundation.Firewall.Modules
{
    /// <summary>
    /// While enabled, lets through loopback and the VPN engine, which carries the tunnel, and
    /// blocks all other traffic in both directions.
    /// </summary>
    [NetfilterSdkCritical]
    internal sealed class KillSwitchFirewallModule : IKillSwitchFirewallModule
    {
        private readonly HydraExecutablePathProvider executablePathProvider;

        private IFirewallModuleContext moduleContext;
        /// <summary>
        /// Swapped as a whole array and never changed in place, so FilteringRules is never null and
        /// a caller holding the old array keeps a fixed set.
        /// </summary>
        private FilteringRule[] filteringRules = new FilteringRule[0];

        public KillSwitchFirewallModule(HydraExecutablePathProvider executablePathProvider)
        {
            this.executablePathProvider = executablePathProvider;
        }

        public event EventHandler<ModuleStateChangedArgs> StateChanged;

        public State State { get; private set; }

        public IReadOnlyCollection<FilteringRule> FilteringRules => filteringRules;

        /// <summary>
        /// A new empty array on each read; this module adds no binding rules.
        /// </summary>
        public IReadOnlyCollection<BindingRule> BindingRules => new BindingRule[0];

        public void Initialize(IFirewallModuleContext moduleContext)
        {
            this.moduleContext = moduleContext;
            SetState(State.Inactive);
        }

        /// <summary>
        /// Unlike Disable, this does not call UpdateRules, so the empty set reaches the consumers
        /// only when UpdateRules next runs.
        /// </summary>
        public void Cleanup()
        {
            filteringRules = new FilteringRule[0];
            SetState(State.Inactive);
        }

        /// <summary>
        /// The driver takes the first rule that matches, so the allow rules come before the block.
        /// </summary>
        public void Enable()
        {
            filteringRules = new[]
            {
                moduleContext.CreateFilteringRule("Kill switch: allow IPv4 loopback")
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithAddressFamily(AddressFamily.InterNetwork)
                    .WithRemoteIPNetworkPrefix(IPNetworkPrefix.Parse("127.0.0.0/8"))
                    .WithFilteringFlags(FilteringFlags.Allow)
                    .Build(),
                moduleContext.CreateFilteringRule("Kill switch: allow IPv6 loopback")
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithAddressFamily(AddressFamily.InterNetworkV6)
                    .WithRemoteIPAddress(IPAddress.IPv6Loopback)
                    .WithFilteringFlags(FilteringFlags.Allow)
                    .Build(),
                moduleContext.CreateFilteringRule("Kill switch: allow the VPN engine")
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithProcessName(executablePathProvider.GetExecutablePath())
                    .WithFilteringFlags(FilteringFlags.Allow)
                    .Build(),
                moduleContext.CreateFilteringRule("Kill switch: block all other traffic")
                    .WithDirection(FilteringRuleDirection.Both)
                    .WithFilteringFlags(FilteringFlags.Block)
                    .Build()
            };

            // State changes before the rules are pushed, so Firewall raises
            // CriticalModuleActivated before the consumers get the block rule. A second Enable
            // raises no event but rebuilds and pushes the rules again.
            SetState(State.Active);
            HydraLogger.Trace("Kill switch enabled");
            moduleContext.UpdateRules();
        }

        public void Disable()
        {
            filteringRules = new FilteringRule[0];

            SetState(State.Inactive);
            HydraLogger.Trace("Kill switch disabled");
            moduleContext.UpdateRules();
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
