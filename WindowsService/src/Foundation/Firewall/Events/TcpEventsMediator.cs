/*
 * Each On method wraps its parameters in a new ValueEventArgs and invokes the matching event
 * synchronously on the calling thread, with the mediator as sender. With no subscribers the event
 * field is null and the call does nothing. Subscribers run in the order they subscribed, and an
 * exception from one skips the rest and reaches the caller.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    /// <summary>
    /// Raises the TCP events reported by the driver handler to the subscribers of ITcpEvents.
    /// </summary>
    internal sealed class TcpEventsMediator : ITcpEvents, ITcpEventsInternal
    {
        /// <summary>
        /// The connection lifecycle events share ITcpConnectionEventParameters, so Closed carries
        /// the same type as ConnectRequest.
        /// </summary>
        public event ValueEventHandler<ITcpConnectionEventParameters> ConnectRequest;
        public event ValueEventHandler<ITcpConnectionEventParameters> Connected;
        public event ValueEventHandler<ITcpConnectionEventParameters> Closed;

        public event ValueEventHandler<ITcpDataEventParameters> Receive;
        public event ValueEventHandler<ITcpDataEventParameters> Send;

        /// <summary>
        /// These two carry only the connection id, with no addresses or data.
        /// </summary>
        public event ValueEventHandler<IConnectionIdEventParameters> CanReceive;
        public event ValueEventHandler<IConnectionIdEventParameters> CanSend;

        public void OnConnectRequest(ITcpConnectionEventParameters parameters)
        {
            // The null-conditional reads the delegate once, so a subscriber removed on another
            // thread after that read is still called this time.
            this.ConnectRequest?.Invoke(this, new ValueEventArgs<ITcpConnectionEventParameters>(parameters));
        }

        public void OnConnected(ITcpConnectionEventParameters parameters)
        {
            this.Connected?.Invoke(this, new ValueEventArgs<ITcpConnectionEventParameters>(parameters));
        }

        public void OnClosed(ITcpConnectionEventParameters parameters)
        {
            this.Closed?.Invoke(this, new ValueEventArgs<ITcpConnectionEventParameters>(parameters));
        }

        public void OnReceive(ITcpDataEventParameters parameters)
        {
            this.Receive?.Invoke(this, new ValueEventArgs<ITcpDataEventParameters>(parameters));
        }

        public void OnSend(ITcpDataEventParameters parameters)
        {
            this.Send?.Invoke(this, new ValueEventArgs<ITcpDataEventParameters>(parameters));
        }

        public void OnCanReceive(IConnectionIdEventParameters parameters)
        {
            this.CanReceive?.Invoke(this, new ValueEventArgs<IConnectionIdEventParameters>(parameters));
        }

        public void OnCanSend(IConnectionIdEventParameters parameters)
        {
            this.CanSend?.Invoke(this, new ValueEventArgs<IConnectionIdEventParameters>(parameters));
        }
    }
}
