/*
 * UDP socket identity: the connection id from the base, plus the owning process, address family
 * and local endpoint.
 */
using System.Net;
using System.Net.Sockets;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IUdpSocketEventParameters : IConnectionIdEventParameters
    {
        int ProcessId { get; }
        AddressFamily AddressFamily { get; }
        IPEndPoint LocalEndPoint { get; }
    }
}
