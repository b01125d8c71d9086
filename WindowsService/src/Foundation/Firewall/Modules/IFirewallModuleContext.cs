/*
 * What a module gets at Initialize: both rule builder factories, filtering thread, IP, TCP and UDP
 * event sources, and UpdateRules.
 */
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IFirewallModuleContext : IFilteringRuleBuilderFactory, IBindingRuleBuilderFactory
    {
        IFilteringThreadEventsInternal FilteringThreadEvents { get; }
        IIPEventsInternal IPEvents { get; }
        ITcpEventsInternal TcpEvents { get; }
        IUdpEventsInternal UdpEvents { get; }

        void UpdateRules();
    }
}
