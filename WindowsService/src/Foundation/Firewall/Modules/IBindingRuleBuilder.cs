/*
 * Describes a fluent builder for BindingRule: every With method returns an IBindingRuleBuilder so
 * calls chain, and Build ends the chain with the rule. Instances come from
 * IBindingRuleBuilderFactory.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Firewall.Rules;
using IPNetworkPrefix = WindowsService.Foundation.Common.Networking.IPNetworkPrefix;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IBindingRuleBuilder
    {
        IBindingRuleBuilder WithProtocol(ProtocolType protocolType);
        IBindingRuleBuilder WithAddressFamily(AddressFamily protocolFamily);
        IBindingRuleBuilder WithProcessId(int processId);
        IBindingRuleBuilder WithProcessName(string processName);
        IBindingRuleBuilder WithLocalPort(int localPort);
        IBindingRuleBuilder WithLocalPorts(params int[] localPorts);
        IBindingRuleBuilder WithLocalPorts(IEnumerable<int> localPorts);
        /// <summary>
        /// The New setters sit beside the match setters, as NF_BINDING_RULE holds newLocalPort and
        /// newLocalIpAddress besides localPort and localIpAddress.
        /// </summary>
        IBindingRuleBuilder WithNewLocalPort(int localPort);
        IBindingRuleBuilder WithLocalIPAddress(IPAddress localAddress);
        IBindingRuleBuilder WithNewLocalIPAddress(IPAddress localAddress);
        IBindingRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix);
        IBindingRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags);

        BindingRule Build();
    }
}
