/*
 * Bundles the event sources and rule-builder factories that a firewall module uses, all handed in
 * once through the constructor and exposed read-only. Rule creation is forwarded to the matching
 * factory, and rule application is forwarded to Owner, which must be assigned before UpdateRules
 * is called.
 */
using System;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal sealed class DefaultFirewallModuleContext
        : IFirewallModuleContextInternal
    {
        public DefaultFirewallModuleContext(
            IFilteringThreadEventsInternal filteringThreadEvents,
            IIPEventsInternal ipEvents,
            ITcpEventsInternal tcpEvents,
            IUdpEventsInternal udpEvents,
            IFilteringRuleBuilderFactory filteringRuleBuilderFactory,
            IBindingRuleBuilderFactory bindingRuleBuilderFactory
        )
        {
            FilteringThreadEvents = filteringThreadEvents;
            IPEvents = ipEvents;
            TcpEvents = tcpEvents;
            UdpEvents = udpEvents;
            FilteringRuleBuilderFactory = filteringRuleBuilderFactory;
            BindingRuleBuilderFactory = bindingRuleBuilderFactory;
        }

        public IFilteringThreadEventsInternal FilteringThreadEvents { get; }

        public IIPEventsInternal IPEvents { get; }

        public ITcpEventsInternal TcpEvents { get; }

        public IUdpEventsInternal UdpEvents { get; }

        /// <summary>
        /// Owner is the only settable member, so it stays null after construction until it is
        /// assigned, and UpdateRules depends on it.
        /// </summary>
        public IFirewall Owner { get; set; }

        internal IFilteringRuleBuilderFactory FilteringRuleBuilderFactory { get; }

        internal IBindingRuleBuilderFactory BindingRuleBuilderFactory { get; }

        public IBindingRuleBuilder CreateBindingRule() => BindingRuleBuilderFactory.CreateBindingRule();

        public IFilteringRuleBuilder CreateFilteringRule(string description)
            => FilteringRuleBuilderFactory.CreateFilteringRule(description);

        public void UpdateRules()
        {
            // Without an owner there is nothing to apply rules to, so the call fails with
            // InvalidOperationException instead of a NullReferenceException.
            if (Owner == null)
            {
                throw new InvalidOperationException();
            }

            Owner.UpdateRules();
        }
    }
}
