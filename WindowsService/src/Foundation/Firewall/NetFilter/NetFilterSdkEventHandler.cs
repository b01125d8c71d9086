/*
 * Receives the SDK's thread, connection and data callbacks, wraps each in an event-parameters
 * object and forwards it to the matching mediator for filtering threads, TCP or UDP. Every
 * callback swallows exceptions, so a failing mediator never throws back into the caller.
 * Connect-request callbacks write a handler's new remote endpoint or filtering flags back into the
 * by-ref struct. Data callbacks pass the buffer on to the SDK service unless a handler chose a
 * PacketAction other than Post.
 */
using System;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Events;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkEventHandler : NF_EventHandler
    {
        /// <summary>
        /// Used here only to post intercepted TCP and UDP data onward once handlers have seen it.
        /// </summary>
        private readonly INetFilterSdkService netFilterSdkService;
        private readonly IFilteringThreadEventsInternal filteringEventsMediator;
        private readonly ITcpEventsInternal tcpEventsMediator;
        private readonly IUdpEventsInternal udpEventsMediator;

        public NetFilterSdkEventHandler(INetFilterSdkService netFilterSdkService,
                                        IFilteringThreadEventsInternal filteringEventsMediator,
                                        ITcpEventsInternal tcpEventsMediator,
                                        IUdpEventsInternal udpEventsMediator)
        {
            this.netFilterSdkService = netFilterSdkService;
            this.filteringEventsMediator = filteringEventsMediator;
            this.tcpEventsMediator = tcpEventsMediator;
            this.udpEventsMediator = udpEventsMediator;
        }

        /// <summary>
        /// Forwards the thread start to the mediator; threadEnd mirrors it, and both drop any
        /// exception.
        /// </summary>
        public void threadStart()
        {
            try
            {
                filteringEventsMediator.OnThreadStart();
            }
            catch
            {
            }
        }

        public void threadEnd()
        {
            try
            {
                filteringEventsMediator.OnThreadEnd();
            }
            catch
            {
            }
        }

        /// <summary>
        /// pConnInfo is by ref, so the address and flag writes below are visible to the caller once
        /// this returns.
        /// </summary>
        public void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var e = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                tcpEventsMediator.OnConnectRequest(e);

                // Only overrides a handler actually set are written back. For example, a handler
                // that sets just FilteringFlags leaves remoteAddress as the SDK supplied it.
                if (e.RemoteEndPointSet)
                {
                    pConnInfo.remoteAddress = e.RemoteEndPoint.ToBytes();
                }

                if (e.FilteringFlagsSet)
                {
                    pConnInfo.filteringFlag = (uint)e.FilteringFlags;
                }
            }
            catch
            {
            }
        }

        public void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var e = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                tcpEventsMediator.OnConnected(e);
            }
            catch
            {
            }
        }

        public void tcpClosed(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var e = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                tcpEventsMediator.OnClosed(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// e starts null so the finally block can tell whether the parameters object was ever
        /// built.
        /// </summary>
        public void tcpReceive(ulong id, IntPtr buf, int len)
        {
            NetFilterSdkTcpDataEventParameters e = null;
            try
            {
                e = new NetFilterSdkTcpDataEventParameters(id, buf, len);
                tcpEventsMediator.OnReceive(e);
            }
            catch
            {
            }
            finally
            {
                // Data is posted when the parameters could not be built (e is null) or when Action
                // is still Post, the constructor's default. A handler that throws after changing
                // Action stops the post; one that throws without changing it still lets the data
                // through. Any other Action leaves the data unposted here.
                if (e == null || e.Action == PacketAction.Post)
                {
                    netFilterSdkService.TcpPostReceive(id, buf, len);
                }
            }
        }

        /// <summary>
        /// Same flow as tcpReceive for outgoing data.
        /// </summary>
        public void tcpSend(ulong id, IntPtr buf, int len)
        {
            NetFilterSdkTcpDataEventParameters e = null;
            try
            {
                e = new NetFilterSdkTcpDataEventParameters(id, buf, len);
                tcpEventsMediator.OnSend(e);
            }
            catch
            {
            }
            finally
            {
                // Same posting rule as receive, through TcpPostSend.
                if (e == null || e.Action == PacketAction.Post)
                {
                    netFilterSdkService.TcpPostSend(id, buf, len);
                }
            }
        }

        /// <summary>
        /// Only the connection id is forwarded; nothing is written back. tcpCanSend and the UDP
        /// can-receive and can-send callbacks follow the same pattern.
        /// </summary>
        public void tcpCanReceive(ulong id)
        {
            try
            {
                var e = new ConnectionIdEventParameters(id);
                tcpEventsMediator.OnCanReceive(e);
            }
            catch
            {
            }
        }

        public void tcpCanSend(ulong id)
        {
            try
            {
                var e = new ConnectionIdEventParameters(id);
                tcpEventsMediator.OnCanSend(e);
            }
            catch
            {
            }
        }

        public void udpCreated(ulong id, NF_UDP_CONN_INFO pConnInfo)
        {
            try
            {
                var e = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
                udpEventsMediator.OnCreated(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same write-back rule as the TCP connect request, applied to the UDP request struct
        /// passed by ref.
        /// </summary>
        public void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnReq)
        {
            try
            {
                var e = new NetFilterSdkUdpConnectionEventParameters(id, ref pConnReq);
                udpEventsMediator.OnConnectRequest(e);

                if (e.RemoteEndPointSet)
                {
                    pConnReq.remoteAddress = e.RemoteEndPoint.ToBytes();
                }

                if (e.FilteringFlagsSet)
                {
                    pConnReq.filteringFlag = (uint)e.FilteringFlags;
                }
            }
            catch
            {
            }
        }

        public void udpClosed(ulong id, NF_UDP_CONN_INFO pConnInfo)
        {
            try
            {
                var e = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
                udpEventsMediator.OnClosed(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The remote address and options pointers pass through unchanged to the post call.
        /// </summary>
        public void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
        {
            NetFilterSdkUdpDataEventParameters e = null;
            try
            {
                e = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
                udpEventsMediator.OnReceive(e);
            }
            catch
            {
            }
            finally
            {
                // Same posting rule as TCP; the remote address and options pointers go back to the
                // SDK as they arrived.
                if (e == null || e.Action == PacketAction.Post)
                {
                    netFilterSdkService.UdpPostReceive(id, remoteAddress, buf, len, options);
                }
            }
            
        }

        public void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
        {
            NetFilterSdkUdpDataEventParameters e = null;
            try
            {
                e = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
                udpEventsMediator.OnSend(e);
            }
            catch
            {
            }
            finally
            {
                // Same posting rule for outgoing UDP data, through UdpPostSend.
                if (e == null || e.Action == PacketAction.Post)
                {
                    netFilterSdkService.UdpPostSend(id, remoteAddress, buf, len, options);
                }
            }
        }

        public void udpCanReceive(ulong id)
        {
            try
            {
                var e = new ConnectionIdEventParameters(id);
                udpEventsMediator.OnCanReceive(e);
            }
            catch
            {
            }
        }

        public void udpCanSend(ulong id)
        {
            try
            {
                var e = new ConnectionIdEventParameters(id);
                udpEventsMediator.OnCanSend(e);
            }
            catch
            {
            }
        }
    }
}
