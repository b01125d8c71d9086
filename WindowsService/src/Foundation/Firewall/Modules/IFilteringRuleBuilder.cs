/*
 * Describes a fluent builder for FilteringRule, started by IFilteringRuleBuilderFactory with a
 * description; every With method returns the builder type so settings chain until Build. Unlike
 * the binding builder it also sets direction and remote ports, addresses and prefixes, and has no
 * New setters.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Firewall.Rules;
using IPNetworkPrefix = WindowsService.Foundation.Common.Networking.IPNetworkPrefix;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IFilteringRuleBuilder
    {
        IFilteringRuleBuilder WithProtocol(ProtocolType protocolType);
        IFilteringRuleBuilder WithAddressFamily(AddressFamily protocolFamily);
        IFilteringRuleBuilder WithProcessId(int processId);
        IFilteringRuleBuilder WithDirection(FilteringRuleDirection direction);
        IFilteringRuleBuilder WithLocalPort(int localPort);
        /// <summary>
        /// Ports come one at a time, as a params array, or as any sequence, for local and remote
        /// alike.
        /// </summary>
        IFilteringRuleBuilder WithLocalPorts(params int[] localPorts);
        IFilteringRuleBuilder WithLocalPorts(IEnumerable<int> localPorts);
        IFilteringRuleBuilder WithRemotePort(int remotePort);
        IFilteringRuleBuilder WithRemotePorts(params int[] remotePorts);
        IFilteringRuleBuilder WithRemotePorts(IEnumerable<int> remotePorts);
        IFilteringRuleBuilder WithLocalIPAddress(IPAddress localAddress);
        IFilteringRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix);
        IFilteringRuleBuilder WithRemoteIPAddress(IPAddress remoteAddress);
        IFilteringRuleBuilder WithRemoteIPNetworkPrefix(IPNetworkPrefix remoteAddressPrefix);
        IFilteringRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags);

        /// <summary>
        /// The native NF_RULE_EX marks its processName field as incompatible with processId.
        /// </summary>
        IFilteringRuleBuilder WithProcessName(string processName);

        FilteringRule Build();
    }
}
