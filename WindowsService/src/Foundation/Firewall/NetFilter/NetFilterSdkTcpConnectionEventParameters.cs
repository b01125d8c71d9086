/*
 * Wraps a native TCP connection record for handlers. Process, direction, address family and
 * endpoints are read from it, with endpoints parsed from the address bytes only on first access.
 * RemoteEndPoint and FilteringFlags accept overrides that shadow the native values, and the two
 * Set flags tell the connect-request handler which overrides to write back.
 */
using System;
using WindowsService.Foundation.Firewall.Events;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Rules;
using System.Net;
using System.Net.Sockets;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkTcpConnectionEventParameters : ConnectionIdEventParameters, ITcpConnectionEventParameters
    {
        private readonly Lazy<IPEndPoint> lazyLocalEndpoint;
        private readonly Lazy<IPEndPoint> lazyRemoteEndpoint;

        private IPEndPoint newRemoteEndPoint;
        private FilteringFlags? newFilteringFlags;

        internal NetFilterSdkTcpConnectionEventParameters(ulong id, ref NF_TCP_CONN_INFO connectionInfo)
            : base(id)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            lazyLocalEndpoint = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.localAddress));
            lazyRemoteEndpoint = new Lazy<IPEndPoint>(() => IPEndPointExtensions.CreateFromBytes(ConnectionInfo.remoteAddress));
        }

        public int ProcessId => (int)this.ConnectionInfo.processId;

        public FilteringRuleDirection Direction => (FilteringRuleDirection)ConnectionInfo.direction;

        public AddressFamily AddressFamily => (AddressFamily)ConnectionInfo.ip_family;

        public IPEndPoint LocalEndPoint => this.lazyLocalEndpoint.Value;

        public IPEndPoint RemoteEndPoint
        {
            // A set value wins over the native address; setting null reverts to the native one and
            // clears RemoteEndPointSet.
            get => this.newRemoteEndPoint ?? this.lazyRemoteEndpoint.Value;
            set => this.newRemoteEndPoint = value;
        }

        public FilteringFlags FilteringFlags
        {
            // An unset override falls back to the native filteringFlag cast to FilteringFlags.
            get => newFilteringFlags ?? (FilteringFlags)ConnectionInfo.filteringFlag;
            set => newFilteringFlags = value;
        }

        internal ulong Id { get; }

        internal NF_TCP_CONN_INFO ConnectionInfo { get; }

        /// <summary>
        /// Checked by the connect-request handler before it writes the address back.
        /// </summary>
        internal bool RemoteEndPointSet => newRemoteEndPoint != null;

        internal bool FilteringFlagsSet => newFilteringFlags != null;
    }
}
