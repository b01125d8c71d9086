/*
 * Wraps the native information for a UDP socket and exposes its owning process, address family and
 * local endpoint. Unlike the connection-request parameters, it holds no remote endpoint and
 * nothing a handler can change.
 */
using System;
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkUdpSocketEventParameters 
        : ConnectionIdEventParameters, IUdpSocketEventParameters
    {
        private readonly Lazy<IPEndPoint> localEndPointLazy;

        public NetFilterSdkUdpSocketEventParameters(
            ulong id, NF_UDP_CONN_INFO connectionInfo
        ) : base(id)
        {
            Id = id;
            ConnectionInfo = connectionInfo;

            // The local endpoint is decoded from the raw address bytes on first access and then
            // reused.
            localEndPointLazy =
                new Lazy<IPEndPoint>(
                    () => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.localAddress)
                );
        }

        public int ProcessId => (int) ConnectionInfo.processId;

        public AddressFamily AddressFamily => (AddressFamily) ConnectionInfo.ip_family;

        public IPEndPoint LocalEndPoint => localEndPointLazy.Value;

        internal ulong Id { get; }

        internal NF_UDP_CONN_INFO ConnectionInfo { get; }
    }
}
