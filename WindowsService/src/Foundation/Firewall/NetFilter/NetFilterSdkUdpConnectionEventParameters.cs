/*
 * Wraps a native UDP connection request and exposes its process, address family and endpoints,
 * while letting handlers override the remote endpoint and the filtering flags. Overrides go into
 * separate fields, so the stored request stays as received, and RemoteEndPointSet and
 * FilteringFlagsSet report whether a handler changed anything.
 */
using System;
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Events;
using WindowsService.Foundation.Firewall.Rules;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkUdpConnectionEventParameters
        : ConnectionIdEventParameters, IUdpConnectionEventParameters
    {
        private readonly Lazy<IPEndPoint> localEndPointLazy;

        private readonly Lazy<IPEndPoint> remoteEndPointLazy;

        private IPEndPoint newRemoteEndPoint;

        private FilteringFlags? newFilteringFlags;

        public NetFilterSdkUdpConnectionEventParameters(
            ulong id, ref NF_UDP_CONN_REQUEST connectionRequestInfo
        ) : base(id)
        {
            Id = id;
            ConnectionRequestInfo = connectionRequestInfo;

            // Each endpoint is parsed from the raw address bytes only on first read, and then the
            // parsed value is reused.
            localEndPointLazy =
                new Lazy<IPEndPoint>(
                    () => IPEndPointExtensions.CreateFromBytes(ConnectionRequestInfo.localAddress)
                );
            remoteEndPointLazy =
                new Lazy<IPEndPoint>(
                    () => IPEndPointExtensions.CreateFromBytes(ConnectionRequestInfo.remoteAddress)
                );
        }

        public IPEndPoint RemoteEndPoint
        {
            // Until a handler assigns a value, the getter falls back to the address in the
            // original request, and assigning null restores that fallback.
            get => newRemoteEndPoint ?? remoteEndPointLazy.Value;
            set => newRemoteEndPoint = value;
        }

        public FilteringFlags FilteringFlags
        {
            // filteringFlag is cast straight to the enum, so the native values must line up with
            // the FilteringFlags members.
            get => newFilteringFlags ?? (FilteringFlags) ConnectionRequestInfo.filteringFlag;
            set => newFilteringFlags = value;
        }

        public int ProcessId => (int) ConnectionRequestInfo.processId;

        public AddressFamily AddressFamily => (AddressFamily) ConnectionRequestInfo.ip_family;

        public IPEndPoint LocalEndPoint => localEndPointLazy.Value;

        internal ulong Id { get; }

        internal NF_UDP_CONN_REQUEST ConnectionRequestInfo { get; }

        internal bool RemoteEndPointSet => !Equals(newRemoteEndPoint, null);

        internal bool FilteringFlagsSet => newFilteringFlags.HasValue;
    }
}
