/*
 * Splits UDP notifications into a subscriber side and a raising side: each On method of
 * IUdpEventsInternal matches one IUdpEvents event by name and parameter type.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IUdpEvents
    {
        /// <summary>
        /// Only ConnectRequest gets the parameters with a settable remote endpoint and flags;
        /// Created and Closed get the socket-level set.
        /// </summary>
        event ValueEventHandler<IUdpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<IUdpSocketEventParameters> Created;
        event ValueEventHandler<IUdpSocketEventParameters> Closed;

        event ValueEventHandler<IUdpDataEventParameters> Receive;
        event ValueEventHandler<IUdpDataEventParameters> Send;

        event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<IConnectionIdEventParameters> CanSend;
    }

    internal interface IUdpEventsInternal
    {
        void OnConnectRequest(IUdpConnectionEventParameters parameters);
        void OnCreated(IUdpSocketEventParameters parameters);
        void OnClosed(IUdpSocketEventParameters parameters);

        void OnReceive(IUdpDataEventParameters parameters);
        void OnSend(IUdpDataEventParameters parameters);

        void OnCanReceive(IConnectionIdEventParameters parameters);
        void OnCanSend(IConnectionIdEventParameters parameters);
    }
}
