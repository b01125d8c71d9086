/*
 * Maps one domain binding rule onto the native binding struct, producing one entry per listed
 * local port, with port numbers stored in network byte order.
 */
using System;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Rules;
using System.Linq;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConverter : IBindingRuleConverter<NF_BINDING_RULE>
    {
        public NF_BINDING_RULE[] Convert(BindingRule rule)
        {
            // HostToNetworkOrder on the short cast keeps the bit pattern, so on a little-endian
            // host port 8080 (0x1F90) is stored as 0x901F; ports above 32767 wrap as a short but
            // keep their bytes.
            var result = new NF_BINDING_RULE
            {
                filteringFlag = (uint)rule.FilteringFlags,
                ip_family = (ushort)rule.AddressFamily,
                protocol = (int)rule.ProtocolType,
                localIpAddress = rule.LocalNetworkPrefix.Prefix?.GetAddressBytes(),
                localIpAddressMask = rule.LocalNetworkPrefix.GetSubnetMaskBytes(),
                newLocalIpAddress = rule.NewLocalIPAddress?.GetAddressBytes(),
                processId = (uint)rule.ProcessId,
                processName = rule.ProcessName,
                newLocalPort = (ushort)System.Net.IPAddress.HostToNetworkOrder((short)rule.NewLocalPort),
            };

            // With no local ports a single entry is returned and its localPort is never assigned.
            if (rule.LocalPorts.IsEmpty)
            {
                return new[] { result };
            }

            return rule.LocalPorts.Select(localPort =>
            {
                NF_BINDING_RULE r = result;

                // A port of zero or less leaves localPort unassigned in that entry, like the
                // no-ports case.
                if (localPort > 0)
                {
                    r.localPort = (ushort)System.Net.IPAddress.HostToNetworkOrder((short)localPort);
                }

                return r;
            }).ToArray();
        }
    }
}
