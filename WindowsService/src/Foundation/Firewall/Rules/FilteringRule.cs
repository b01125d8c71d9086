/*
 * Holds one filtering rule: a description fixed at construction plus settable match criteria such
 * as ports, prefixes, process and direction, and renders all of them as text.
 */
using System;
using System.Collections.Immutable;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Firewall.Rules
{
    /// <summary>
    /// Provides a filtering rule structure.
    /// </summary>
    internal sealed class FilteringRule
    {
        private readonly string description;

        internal FilteringRule(string description)
        {
            this.description = description;
        }

        internal string Description => this.description;

        /// <summary>
        /// Both port lists start as Empty, not as a default array, so an unset list can be
        /// enumerated or checked for Length without throwing.
        /// </summary>
        internal ImmutableArray<int> LocalPorts { get; set; } = ImmutableArray<int>.Empty;

        internal ImmutableArray<int> RemotePorts { get; set; } = ImmutableArray<int>.Empty;

        internal AddressFamily AddressFamily { get; set; }

        internal ProtocolType ProtocolType { get; set; }

        internal FilteringRuleDirection Direction { get; set; }

        internal int ProcessId { get; set; }

        internal string ProcessName { get; set; }

        internal IPNetworkPrefix LocalNetworkPrefix { get; set; }

        internal IPNetworkPrefix RemoteNetworkPrefix { get; set; }

        internal FilteringFlags FilteringFlags { get; set; }

        public override string ToString()
        {
            var properties = new StringBuilder();
            // Non-public properties must be included since all of them, Description too, are
            // internal; the result lists each as Name: value separated by spaces.
            var propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo info in propertyInfos)
            {
                properties.Append($"{info.Name}: {info.GetValue(this, null)} ");
            }
            return properties.ToString().Trim();
        }
    }
}
