/*
 * Adds a writable remote endpoint and writable filtering flags to the UDP socket data.
 */
using System.Net;
using WindowsService.Foundation.Firewall.Rules;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IUdpConnectionEventParameters : IUdpSocketEventParameters
    {
        IPEndPoint RemoteEndPoint { get; set; }
        FilteringFlags FilteringFlags { get; set; }
    }
}
