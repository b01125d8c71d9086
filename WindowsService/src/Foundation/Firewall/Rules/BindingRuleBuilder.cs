/*
 * Builds a BindingRule through chained calls, each writing one property of a single rule owned by
 * the builder and returning the builder itself. Build hands back that same rule object, so calls
 * made after Build still change it. A later call to a setter overwrites an earlier one; nothing is
 * validated or merged.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;

using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Modules;

namespace WindowsService.Foundation.Firewall.Rules
{
    /// <summary>
    /// Provides an implementation of binding rule builder.
    /// </summary>
    internal sealed class BindingRuleBuilder : IBindingRuleBuilder
    {
        /// <summary>
        /// Created once per builder; ProtocolType and AddressFamily stay at their enum default 0
        /// and the ports stay Empty until set.
        /// </summary>
        private readonly BindingRule rule = new BindingRule();

        public IBindingRuleBuilder WithProtocol(ProtocolType protocolType)
        {
            this.rule.ProtocolType = protocolType;
            return this;
        }

        public IBindingRuleBuilder WithAddressFamily(AddressFamily addressFamily)
        {
            this.rule.AddressFamily = addressFamily;
            return this;
        }

        public IBindingRuleBuilder WithProcessId(int processId)
        {
            this.rule.ProcessId = processId;
            return this;
        }

        public IBindingRuleBuilder WithProcessName(string processName)
        {
            this.rule.ProcessName = processName;
            return this;
        }

        public IBindingRuleBuilder WithLocalPort(int localPort)
        {
            // Replaces the whole port list with one entry instead of adding to it:
            // WithLocalPorts(80, 443) followed by WithLocalPort(8080) leaves only 8080.
            this.rule.LocalPorts = ImmutableArray.Create(localPort);
            return this;
        }

        public IBindingRuleBuilder WithLocalPorts(params int[] localPorts)
        {
            // The cast makes the call bind to the IEnumerable overload; passing the array directly
            // would pick this overload again and recurse.
            return this.WithLocalPorts((IEnumerable<int>)localPorts);
        }

        public IBindingRuleBuilder WithLocalPorts(IEnumerable<int> localPorts)
        {
            this.rule.LocalPorts = ImmutableArray.CreateRange(localPorts);
            return this;
        }

        public IBindingRuleBuilder WithNewLocalPort(int localPort)
        {
            this.rule.NewLocalPort = localPort;
            return this;
        }

        public IBindingRuleBuilder WithLocalIPAddress(IPAddress localAddress)
        {
            // Wraps the address with IPNetworkPrefix.CreateDirect and goes through
            // WithLocalIPNetworkPrefix, so both calls fill one property and the later call wins.
            return this.WithLocalIPNetworkPrefix(IPNetworkPrefix.CreateDirect(localAddress));
        }

        public IBindingRuleBuilder WithNewLocalIPAddress(IPAddress localAddress)
        {
            this.rule.NewLocalIPAddress = localAddress;
            return this;
        }

        public IBindingRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix)
        {
            this.rule.LocalNetworkPrefix = localAddressPrefix;
            return this;
        }

        public IBindingRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            this.rule.FilteringFlags = filteringFlags;
            return this;
        }

        public BindingRule Build() => this.rule;
    }
}
