using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    /// <summary>
    /// Raises the IP packet events reported by the driver handler to the subscribers of IIPEvents.
    /// </summary>
    internal sealed class IPEventsMediator : IIPEvents, IIPEventsInternal
    {
        public event ValueEventHandler<IIPEventParameters> IPReceive;
        public event ValueEventHandler<IIPEventParameters> IPSend;

        public void OnIPReceive(IIPEventParameters parameters)
        {
            this.IPReceive?.Invoke(this, new ValueEventArgs<IIPEventParameters>(parameters));
        }

        public void OnIPSend(IIPEventParameters parameters)
        {
            this.IPSend?.Invoke(this, new ValueEventArgs<IIPEventParameters>(parameters));
        }
    }
}
