/*
 * Maps one domain filtering rule onto the native extended rule struct and expands the port lists
 * into one entry per port or per port pair, with ports stored in network byte order.
 */
using System;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Rules;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkFilteringRuleConverter : IFilteringRuleConverter<NF_RULE_EX>
    {
        public IEnumerable<NF_RULE_EX> Convert(FilteringRule rule)
        {
            // An Unknown protocol is sent as ProtocolType.IP (value 0), and the process name is
            // lowercased with the invariant culture.
            NF_RULE_EX result = new NF_RULE_EX
            {
                filteringFlag = (uint)rule.FilteringFlags,
                direction = (byte)rule.Direction,
                ip_family = ((ushort)rule.AddressFamily),
                protocol = (int)(rule.ProtocolType == ProtocolType.Unknown ? ProtocolType.IP : rule.ProtocolType),
                localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
                localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
                remoteIpAddress = rule.RemoteNetworkPrefix.Prefix?.GetAddressBytes(),
                remoteIpAddressMask = rule.RemoteNetworkPrefix.GetSubnetMaskBytes(),
                processId = (uint)rule.ProcessId,
                processName = rule.ProcessName?.ToLowerInvariant(),
            };

            // With both port lists empty, one entry with no ports assigned is returned.
            if (rule.LocalPorts.IsEmpty && rule.RemotePorts.IsEmpty)
            {
                return new[] { result };
            }

            if (rule.LocalPorts.Any() && rule.RemotePorts.IsEmpty)
            {
                // The returned sequences are lazy; each CopyWithPorts call runs only when the
                // caller enumerates.
                return rule.LocalPorts.Select(x => CopyWithPorts(x, 0));
            }

            if (rule.LocalPorts.IsEmpty && rule.RemotePorts.Any())
            {
                return rule.RemotePorts.Select(x => CopyWithPorts(0, x));
            }

            // Both lists non-empty give the cross product: local {80, 443} with remote {53} yields
            // two entries, (80,53) and (443,53).
            return rule.LocalPorts.SelectMany(x => rule.RemotePorts.Select(y => CopyWithPorts(x, y)));

            // Starts from the template built above and assigns only ports greater than zero, so
            // passing 0 leaves that side's port unassigned.
            NF_RULE_EX CopyWithPorts(int localPort, int remotePort)
            {
                NF_RULE_EX r = result;
                if (localPort > 0)
                {
                    r.localPort = (ushort)System.Net.IPAddress.HostToNetworkOrder((short)localPort);
                }

                if (remotePort > 0)
                {
                    r.remotePort = (ushort)System.Net.IPAddress.HostToNetworkOrder((short)remotePort);
                }

                return r;
            }
        }
    }
}
