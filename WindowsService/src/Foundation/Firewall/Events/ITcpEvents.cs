/*
 * Splits TCP notifications into a subscriber side and a raising side: each On method of
 * ITcpEventsInternal matches one ITcpEvents event by name and parameter type.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface ITcpEvents
    {
        /// <summary>
        /// Connection events carry endpoints, process and direction; data events carry bytes and an
        /// action; CanReceive and CanSend carry only the connection id.
        /// </summary>
        event ValueEventHandler<ITcpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<ITcpConnectionEventParameters> Connected;
        event ValueEventHandler<ITcpConnectionEventParameters> Closed;

        event ValueEventHandler<ITcpDataEventParameters> Receive;
        event ValueEventHandler<ITcpDataEventParameters> Send;

        event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<IConnectionIdEventParameters> CanSend;
    }

    internal interface ITcpEventsInternal
    {
        void OnConnectRequest(ITcpConnectionEventParameters parameters);
        void OnConnected(ITcpConnectionEventParameters parameters);
        void OnClosed(ITcpConnectionEventParameters parameters);

        void OnReceive(ITcpDataEventParameters parameters);
        void OnSend(ITcpDataEventParameters parameters);

        void OnCanReceive(IConnectionIdEventParameters parameters);
        void OnCanSend(IConnectionIdEventParameters parameters);
    }
}
