/*
 * Common contract of firewall modules: Initialize receives the module context and Cleanup pairs
 * with it, while the module exposes its State, a change event, and its current filtering and
 * binding rules.
 */
using System;
using System.Collections.Generic;
using WindowsService.Foundation.Firewall.Rules;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IFirewallModule
    {
        event EventHandler<ModuleStateChangedArgs> StateChanged;

        State State { get; }

        IReadOnlyCollection<FilteringRule> FilteringRules { get; }
        IReadOnlyCollection<BindingRule> BindingRules { get; }

        void Initialize(IFirewallModuleContext moduleContext);
        void Cleanup();
    }
}
