/*
 * Holds the settings of one binding rule as settable properties and renders them as text; any
 * property a builder never sets keeps its default.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Firewall.Rules
{
    /// <summary>
    /// Provides a filtering rule structure.
    /// </summary>
    internal sealed class BindingRule
    {
        /// <summary>
        /// Starts as Empty rather than a default array, so a rule with no ports set can still be
        /// enumerated or have its Length read.
        /// </summary>
        internal ImmutableArray<int> LocalPorts { get; set; } = ImmutableArray<int>.Empty;

        internal AddressFamily AddressFamily { get; set; }

        internal ProtocolType ProtocolType { get; set; }

        internal int ProcessId { get; set; }

        internal string ProcessName { get; set; }

        internal int NewLocalPort { get; set; }

        internal IPNetworkPrefix LocalNetworkPrefix { get; set; }

        internal IPAddress NewLocalIPAddress { get; set; }

        internal FilteringFlags FilteringFlags { get; set; }

        public override string ToString()
        {
            var properties = new StringBuilder();
            // Non-public properties must be included because every property here is internal; with
            // Public alone the text would be empty.
            var propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (PropertyInfo info in propertyInfos)
            {
                properties.Append($"{info.Name}: {info.GetValue(this, null)} ");
            }
            return properties.ToString().Trim();
        }
    }
}
