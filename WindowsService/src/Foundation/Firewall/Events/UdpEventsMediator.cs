/*
 * Works like the TCP mediator: each On method builds a ValueEventArgs around its parameters and
 * invokes its event at once on the caller's thread. Nothing happens when nobody subscribed, and a
 * subscriber's exception reaches the caller.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    /// <summary>
    /// Raises the UDP events reported by the driver handler to the subscribers of IUdpEvents.
    /// </summary>
    internal sealed class UdpEventsMediator : IUdpEvents, IUdpEventsInternal
    {
        /// <summary>
        /// Unlike TCP, Created and Closed use socket parameters and only ConnectRequest uses
        /// connection parameters, so Closed handlers receive IUdpSocketEventParameters.
        /// </summary>
        public event ValueEventHandler<IUdpConnectionEventParameters> ConnectRequest;
        public event ValueEventHandler<IUdpSocketEventParameters> Created;
        public event ValueEventHandler<IUdpSocketEventParameters> Closed;

        public event ValueEventHandler<IUdpDataEventParameters> Receive;
        public event ValueEventHandler<IUdpDataEventParameters> Send;

        /// <summary>
        /// As for TCP, these two carry only the connection id.
        /// </summary>
        public event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        public event ValueEventHandler<IConnectionIdEventParameters> CanSend;

        public void OnConnectRequest(IUdpConnectionEventParameters parameters)
        {
            this.ConnectRequest?.Invoke(this, new ValueEventArgs<IUdpConnectionEventParameters>(parameters));
        }

        public void OnCreated(IUdpSocketEventParameters parameters)
        {
            this.Created?.Invoke(this, new ValueEventArgs<IUdpSocketEventParameters>(parameters));
        }

        public void OnClosed(IUdpSocketEventParameters parameters)
        {
            this.Closed?.Invoke(this, new ValueEventArgs<IUdpSocketEventParameters>(parameters));
        }

        public void OnReceive(IUdpDataEventParameters parameters)
        {
            this.Receive?.Invoke(this, new ValueEventArgs<IUdpDataEventParameters>(parameters));
        }

        public void OnSend(IUdpDataEventParameters parameters)
        {
            this.Send?.Invoke(this, new ValueEventArgs<IUdpDataEventParameters>(parameters));
        }

        public void OnCanReceive(IConnectionIdEventParameters parameters)
        {
            this.CanReceive?.Invoke(this, new ValueEventArgs<IConnectionIdEventParameters>(parameters));
        }

        public void OnCanSend(IConnectionIdEventParameters parameters)
        {
            // Nothing here keeps state between calls, so the mediator has no view of which sockets
            // are open; pairing Created with Closed is up to subscribers.
            this.CanSend?.Invoke(this, new ValueEventArgs<IConnectionIdEventParameters>(parameters));
        }
    }
}
