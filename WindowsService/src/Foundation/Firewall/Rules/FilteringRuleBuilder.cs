/*
 * Builds a FilteringRule by chained calls that each set one property on a single rule and return
 * the builder. Create is the only way in, because the constructor is private, and it fixes the
 * description and marks the protocol as Unknown. Build returns that same rule instance, so later
 * builder calls keep changing it; setters overwrite and never merge.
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
    /// Provides an implementation of filtering rule builder.
    /// </summary>
    internal sealed class FilteringRuleBuilder : IFilteringRuleBuilder
    {
        private readonly FilteringRule rule;

        private FilteringRuleBuilder(string description)
        {
            // ProtocolType is set to Unknown (-1) because the enum default is IP (0); without this
            // an unset protocol could not be told apart from an explicit IP choice.
            rule = new FilteringRule(description)
            {
                ProtocolType = ProtocolType.Unknown
            };
        }

        public static IFilteringRuleBuilder Create(string description)
        {
            return new FilteringRuleBuilder(description);
        }

        public IFilteringRuleBuilder WithProtocol(ProtocolType protocolType)
        {
            this.rule.ProtocolType = protocolType;
            return this;
        }

        public IFilteringRuleBuilder WithAddressFamily(AddressFamily addressFamily)
        {
            this.rule.AddressFamily = addressFamily;
            return this;
        }

        public IFilteringRuleBuilder WithProcessId(int processId)
        {
            this.rule.ProcessId = processId;
            return this;
        }

        public IFilteringRuleBuilder WithDirection(FilteringRuleDirection direction)
        {
            this.rule.Direction = direction;
            return this;
        }

        public IFilteringRuleBuilder WithLocalPort(int localPort)
        {
            // Replaces the local port list with one entry; it does not append to ports set
            // earlier.
            this.rule.LocalPorts = ImmutableArray.Create(localPort);
            return this;
        }

        public IFilteringRuleBuilder WithLocalPorts(params int[] localPorts)
        {
            // Casting to IEnumerable<int> sends the call to the other overload; without it the
            // array would bind to this params overload and recurse.
            return this.WithLocalPorts((IEnumerable<int>)localPorts);
        }

        public IFilteringRuleBuilder WithLocalPorts(IEnumerable<int> localPorts)
        {
            this.rule.LocalPorts = ImmutableArray.CreateRange(localPorts);
            return this;
        }

        public IFilteringRuleBuilder WithRemotePort(int remotePort)
        {
            // Same replace-not-append rule as local ports: WithRemotePorts(53, 853) followed by
            // WithRemotePort(80) leaves only 80.
            this.rule.RemotePorts = ImmutableArray.Create(remotePort);
            return this;
        }

        public IFilteringRuleBuilder WithRemotePorts(params int[] remotePorts)
        {
            return this.WithRemotePorts((IEnumerable<int>)remotePorts);
        }

        public IFilteringRuleBuilder WithRemotePorts(IEnumerable<int> remotePorts)
        {
            this.rule.RemotePorts = ImmutableArray.CreateRange(remotePorts);
            return this;
        }

        public IFilteringRuleBuilder WithLocalIPAddress(IPAddress localAddress)
        {
            // The address becomes a single-address prefix via IPNetworkPrefix.CreateDirect and
            // goes through the prefix setter, so address and prefix calls share one property and
            // the last one wins.
            return this.WithLocalIPNetworkPrefix(IPNetworkPrefix.CreateDirect(localAddress));
        }

        public IFilteringRuleBuilder WithLocalIPNetworkPrefix(IPNetworkPrefix localAddressPrefix)
        {
            this.rule.LocalNetworkPrefix = localAddressPrefix;
            return this;
        }

        public IFilteringRuleBuilder WithRemoteIPAddress(IPAddress remoteAddress)
        {
            return this.WithRemoteIPNetworkPrefix(IPNetworkPrefix.CreateDirect(remoteAddress));
        }

        public IFilteringRuleBuilder WithRemoteIPNetworkPrefix(IPNetworkPrefix remoteAddressPrefix)
        {
            this.rule.RemoteNetworkPrefix = remoteAddressPrefix;
            return this;
        }

        public IFilteringRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            this.rule.FilteringFlags = filteringFlags;
            return this;
        }

        public IFilteringRuleBuilder WithProcessName(string processName)
        {
            this.rule.ProcessName = processName;
            return this;
        }

        /// <summary>
        /// No checks run here; properties never set keep their defaults, such as ProcessId 0 and a
        /// null ProcessName.
        /// </summary>
        public FilteringRule Build() => this.rule;
    }
}
