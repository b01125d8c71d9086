/*
 * UDP payload as read-only memory with its remote endpoint; unlike TCP data, it carries no
 * connection id.
 */
using System;
using System.Net;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IUdpDataEventParameters
    {
        IPEndPoint RemoteEndPoint { get; }
        ReadOnlyMemory<byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
