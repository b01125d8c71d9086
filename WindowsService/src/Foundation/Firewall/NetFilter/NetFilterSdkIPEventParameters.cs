/*
 * Wraps one intercepted IP packet. It exposes fields of the native packet options as typed values
 * and copies the unmanaged packet bytes into a managed array only when Data is first read. Its
 * settable PacketAction is read by the IP event handler to decide whether to post the packet.
 */
using System;
using System.Collections.Generic;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkIPEventParameters : IIPEventParameters
    {
        private readonly Lazy<IReadOnlyCollection<byte>> lazyData;

        public NetFilterSdkIPEventParameters(IntPtr buffer, int length, ref NF_IP_PACKET_OPTIONS options)
        {
            Buffer = buffer;
            Length = length;
            Options = options;
            // The copy reads length bytes from buffer at first access, not at construction, and
            // later reads return the same array.
            lazyData =
                new Lazy<IReadOnlyCollection<byte>>(
                    () =>
                    {
                        byte[] result = new byte[length];
                        System.Runtime.InteropServices.Marshal.Copy(buffer, result, 0, length);
                        return result;
                    });
            // Post by default, so a packet no handler touches is passed on.
            Action = PacketAction.Post;
        }

        public System.Net.Sockets.AddressFamily AddressFamily => (System.Net.Sockets.AddressFamily)Options.ip_family;

        public int HeaderSize => (int)Options.ipHeaderSize;

        public int CompartmentId => (int)Options.compartmentId;

        public int InterfaceIndex => (int)Options.interfaceIndex;

        public int SubInterfaceIndex => (int)Options.subInterfaceIndex;

        /// <summary>
        /// True when the NFIF_READONLY bit is set in flags, whatever other bits are also set.
        /// </summary>
        public bool IsReadOnly => (Options.flags & (uint)NF_IP_FLAG.NFIF_READONLY) == (uint)NF_IP_FLAG.NFIF_READONLY;

        public IReadOnlyCollection<byte> Data => lazyData.Value;

        public PacketAction Action { get; set; }

        internal IntPtr Buffer { get; }

        internal int Length { get; }

        internal NF_IP_PACKET_OPTIONS Options { get; }
    }
}
