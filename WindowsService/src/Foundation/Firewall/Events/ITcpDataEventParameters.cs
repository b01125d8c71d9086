/*
 * Bytes of one TCP transfer tied to a connection id, with a writable Action.
 */
using System.Collections.Generic;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface ITcpDataEventParameters : IConnectionIdEventParameters
    {
        IReadOnlyCollection<byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
