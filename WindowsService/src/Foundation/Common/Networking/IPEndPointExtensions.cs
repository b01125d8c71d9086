/*
 * Converts endpoints to and from the raw socket-address byte layout. ToBytes copies a
 * SocketAddress out byte by byte. The Create methods parse such bytes back into an IPEndPoint,
 * from an array, a span or an unmanaged pointer. Array and pointer input both end in
 * CreateFromSpan, which reads family, port and address at fixed offsets.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace WindowsService.Foundation.Common.Networking
{
    internal static class IPEndPointExtensions
    {
        internal static byte[] ToBytes(this IPEndPoint endPoint)
            => ToBytes(endPoint.Serialize());

        internal static byte[] ToBytes(this SocketAddress socketAddress)
        {
            var bytes = new byte[socketAddress.Size];

            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = socketAddress[i];
            }

            return bytes;
        }

        internal static IPEndPoint CreateFromBytes(this byte[] bytes)
            => CreateFromSpan(bytes.AsSpan());

        /// <summary>
        /// The port is read little-endian and then passed through NetworkToHostOrder. On a
        /// little-endian host, bytes 01 BB give 0xBB01, which is swapped back to 0x01BB = 443. A
        /// span too short for a read or slice throws ArgumentOutOfRangeException.
        /// </summary>
        internal static IPEndPoint CreateFromSpan(ReadOnlySpan<byte> span)
        {
            // https://docs.microsoft.com/en-us/windows/desktop/api/ws2ipdef/ns-ws2ipdef-_sockaddr_in
            // The first 2 bytes (little endian) describe the family, IPv4 or IPv6
            var family = (AddressFamily)BinaryPrimitives.ReadUInt16LittleEndian(span);

            // The next 2 bytes (big endian) describe the port
            var port = (ushort)IPAddress.NetworkToHostOrder(BinaryPrimitives.ReadInt16LittleEndian(span.Slice(2, 2)));

            byte[] address;

            switch (family)
            {
                // For IPv4, bytes 4-7 hold the address.
                case AddressFamily.InterNetwork: // IPv4
                    address = span.Slice(4, 4).ToArray();
                    break;
                case AddressFamily.InterNetworkV6: // IPv6
                    // For IPv6, the address is bytes 8-23. Bytes 4-7 and 24-27 are not read, so
                    // the IPAddress built below carries no scope ID.
                    address = span.Slice(8, 16).ToArray();
                    break;
                default:
                    // Any family other than IPv4 or IPv6 is rejected with ArgumentException.
                    throw new ArgumentException($"Unsupported IP address family '{family}'");
            }

            return new IPEndPoint(new IPAddress(address), port);
        }

        internal static unsafe IPEndPoint CreateFromIntPtr(IntPtr source)
        {
            // The span covers 28 bytes, the IPv6 socket-address size, but only the bytes the parse
            // touches are read: up to 8 for IPv4 and 24 for IPv6.
            var span = new Span<byte>(source.ToPointer(), SockAddrSize);

            // Family value 2 is IPv4, so the span is cut to the 16-byte IPv4 socket-address size.
            if (BinaryPrimitives.ReadUInt16LittleEndian(span) == SockAddrInFamily)
            {
                span = span.Slice(0, SockAddrInSize);
            }

            return CreateFromSpan(span);
        }

        private const int SockAddrSize = 28;

        private const int SockAddrInSize = 16;

        private const int SockAddrInFamily = 2;
    }
}
