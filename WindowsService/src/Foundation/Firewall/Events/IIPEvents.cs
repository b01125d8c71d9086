/*
 * Subscriber-side IP send and receive events, mirrored by name in the internal interface's On
 * methods.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IIPEvents
    {
        event ValueEventHandler<IIPEventParameters> IPReceive;
        event ValueEventHandler<IIPEventParameters> IPSend;
    }

    internal interface IIPEventsInternal
    {
        void OnIPReceive(IIPEventParameters parameters);
        void OnIPSend(IIPEventParameters parameters);
    }
}
