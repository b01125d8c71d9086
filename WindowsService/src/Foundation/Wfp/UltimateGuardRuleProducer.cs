/*
 * Holds firewall permissions for as long as one object lives. The constructor asks the rule
 * consumer to permit a network adapter, by its virtual adapter index, and the host process, by its
 * full image name, and keeps both handles that come back. Dispose then disposes those handles.
 */
using System;
using System.Collections.Generic;
using WindowsService.Foundation.ExtProc.Hydra;
using WindowsService.Foundation.WfpInterop;

namespace WindowsService.Foundation.Wfp
{
    internal sealed class UltimateGuardRuleProducer : IDisposable
    {
        private readonly MelraDor host;
        private readonly IConsumeFirewallRules firewallRules;
        private readonly List<IDisposable> disposables;

        internal UltimateGuardRuleProducer(MelraDor host, NetworkDeviceInfo networkDevice, IConsumeFirewallRules firewallRules)
        {
            this.host = host;
            this.firewallRules = firewallRules;
            this.disposables = new List<IDisposable>();

            this.disposables.Add(this.firewallRules.PermitNetworkAdapter(networkDevice.VirtualAdapterIndex.Value));
            this.disposables.Add(this.firewallRules.PermitProcess(host.FullImageName));
        }

        public void Dispose()
        {
            // Handles are disposed in the order they were added, so the adapter permission goes
            // before the process permission.
            this.disposables.ForEach(disposable => disposable.Dispose());
        }
    }
}
