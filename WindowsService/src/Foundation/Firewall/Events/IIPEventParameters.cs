/*
 * Describes one IP packet: family, header size, compartment, interface indices and bytes are
 * read-only. Action is the only writable member.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace WindowsService.Foundation.Firewall.Events
{
    internal interface IIPEventParameters
    {
        AddressFamily AddressFamily { get; }
        int HeaderSize { get; }
        int CompartmentId { get; }
        int InterfaceIndex { get; }
        int SubInterfaceIndex { get; }
        bool IsReadOnly { get; }
        IReadOnlyCollection<byte> Data { get; }

        PacketAction Action { get; set; }
    }
}
