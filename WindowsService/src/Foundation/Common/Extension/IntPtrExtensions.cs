/*
 * Copies a given number of bytes from unmanaged memory into a new managed array, returned as is or
 * wrapped as read-only memory.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsService.Foundation.Common.Extension
{
    internal static class IntPtrExtensions
    {
        internal static ReadOnlyMemory<byte> ToReadOnlyMemory(this IntPtr dataPtr, int length)
        {
            var buffer = new byte[length];

            // A zero length returns an empty array without reading the pointer, so a null pointer
            // is accepted in that case.
            if (length == 0)
                return buffer;

            Marshal.Copy(dataPtr, buffer, 0, length);
            return new ReadOnlyMemory<byte>(buffer, 0, length);
        }

        internal static byte[] ToArray(this IntPtr dataPtr, int length)
        {
            var buffer = new byte[length];

            if (length == 0)
                return buffer;

            Marshal.Copy(dataPtr, buffer, 0, length);
            return buffer;
        }
    }
}
