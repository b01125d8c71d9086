/*
 * Wraps one intercepted TCP data chunk for handlers. The unmanaged buffer is copied into a managed
 * array only when Data is first read, and Action, defaulting to Post, tells the event handler
 * whether to post the chunk onward.
 */
using System;
using System.Collections.Generic;
using WindowsService.Foundation.Firewall.Events;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkTcpDataEventParameters : ConnectionIdEventParameters, ITcpDataEventParameters
    {

        private readonly Lazy<IReadOnlyCollection<byte>> lazyData;

        public NetFilterSdkTcpDataEventParameters(ulong id, IntPtr buffer, int length)
            : base(id)
        {
            Buffer = buffer;
            Length = length;
            Action = PacketAction.Post;
            lazyData =
                new Lazy<IReadOnlyCollection<byte>>(
                    () =>
                    {
                        // Copies exactly length bytes starting at buffer, at first access to Data.
                        byte[] result = new byte[length];
                        System.Runtime.InteropServices.Marshal.Copy(buffer, result, 0, length);
                        return result;
                    });
        }

        public IReadOnlyCollection<byte> Data => lazyData.Value;

        public PacketAction Action { get; set; }

        internal IntPtr Buffer { get; }

        internal int Length { get; }
    }
}
