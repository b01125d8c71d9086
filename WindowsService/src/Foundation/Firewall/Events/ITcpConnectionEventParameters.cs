/*
 * Describes a TCP connection for its events. Only FilteringFlags is writable; process, direction,
 * family and endpoints are read-only, and the id comes from the base interface.
 */
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Firewall.Rules;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface ITcpConnectionEventParameters : IConnectionIdEventParameters
    {
        int ProcessId { get; }
        FilteringRuleDirection Direction { get; }
        AddressFamily AddressFamily { get; }

        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; }

        FilteringFlags FilteringFlags { get; set; }
    }
}
