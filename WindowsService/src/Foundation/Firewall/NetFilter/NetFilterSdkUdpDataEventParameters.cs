/*
 * Captures one UDP datagram event. The remote endpoint and payload are read from native pointers
 * at construction, and Action starts as Post and can be changed by a handler.
 */
using System;
using System.Net;
using WindowsService.Foundation.Common.Extension;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkUdpDataEventParameters
        : ConnectionIdEventParameters, IUdpDataEventParameters
    {
        public NetFilterSdkUdpDataEventParameters(
            ulong id, IntPtr remoteAddress, IntPtr buffer, int length
        ): base(id)
        {
            Action = PacketAction.Post;
            RemoteEndPoint = IPEndPointExtensions.CreateFromIntPtr(remoteAddress);
            // Data covers exactly length bytes starting at buffer.
            Data = buffer.ToReadOnlyMemory(length);
        }

        public IPEndPoint RemoteEndPoint { get; }

        public ReadOnlyMemory<byte> Data { get; }

        public PacketAction Action { get; set; }
    }
}
