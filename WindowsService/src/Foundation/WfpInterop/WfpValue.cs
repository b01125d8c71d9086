/*
 * Builds WFP condition values from managed numbers, addresses and ranges. Types of 32 bits or
 * fewer become WfpEmbeddedValue. 64-bit numbers, byte arrays and address ranges are copied into a
 * MemoryReference and wrapped in WfpIndirectValue, whose Dispose releases that memory. Each result
 * fills an FwpValue0 through GetValue.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal abstract class WfpValue
    {
        /// <summary>
        /// A shared singleton, since an empty value carries no state.
        /// </summary>
        internal static readonly WfpValue Empty = new WfpEmptyValue();

        internal abstract void GetValue(ref UnsafeNativeMethods.FwpValue0 value);

        /// <summary>
        /// The eight bytes come from BitConverter, so they are in the machine's byte order.
        /// </summary>
        internal static WfpValue Create(ulong value)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpUint64, MemoryReference.Create(BitConverter.GetBytes(value)));
        }

        internal static WfpValue Create(long value)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpInt64, MemoryReference.Create(BitConverter.GetBytes(value)));
        }

        internal static WfpValue Create(uint value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(int value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(ushort value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(short value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(byte value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue Create(sbyte value)
        {
            return new WfpEmbeddedValue(value);
        }

        internal static WfpValue CreateByteBlob(MemoryReference memory)
        {
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpByteBlobType, memory);
        }

        /// <summary>
        /// Throws on any length other than 16; the array is copied into unmanaged memory as is.
        /// </summary>
        internal static WfpValue CreateByteArray16(byte[] value)
        {
            if (value.Length != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(value), ErrorMessages.ArraySizeShouldBeExactly16bytes);
            }

            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpByteArray16Type, MemoryReference.Create(value));
        }

        internal static WfpValue Create(IPAddress address)
        {
            switch (address.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    return Create((uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0)));
                case AddressFamily.InterNetworkV6:
                    // IPv6 addresses keep their 16 bytes in network order.
                    return CreateByteArray16(address.GetAddressBytes());
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Address family {0:G} is not supported.", address.AddressFamily));
            }
        }

        internal static WfpValue CreateIpRangeV4(IPAddress address, IPAddress mask)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentOutOfRangeException(nameof(address), ErrorMessages.AddressFamilyMustBeInterNetwork);
            }

            if (mask.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentOutOfRangeException(nameof(mask), ErrorMessages.AddressFamilyMustBeInterNetwork);
            }

            var value = new byte[8];
            var addressBytes = address.GetAddressBytes().Reverse().ToArray();
            var maskBytes = mask.GetAddressBytes().Reverse().ToArray();
            Buffer.BlockCopy(addressBytes, 0, value, 0, 4);
            Buffer.BlockCopy(maskBytes, 0, value, 4, 4);
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpV4AddrMask, MemoryReference.Create(value));
        }

        /// <summary>
        /// Same layout as the mask overload, but the mask is computed from a prefix length of 0 to
        /// 32; larger prefixes throw.
        /// </summary>
        internal static WfpValue CreateIpRangeV4(IPAddress address, byte prefix)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException(ErrorMessages.AddressFamilyMustBeInterNetwork);
            }

            if (prefix > 32)
            {
                throw new ArgumentOutOfRangeException(nameof(prefix), ErrorMessages.SubnetPrefixMustBeInRange32);
            }

            var value = new byte[8];
            var addressBytes = address.GetAddressBytes().Reverse().ToArray();
            // The shift is done in 64 bits so that prefix 0 works: 1L << 32 minus one is
            // 0xFFFFFFFF, and its complement truncated to uint is 0. For prefix 24, 1L << 8 minus
            // one is 255 and the result is 0xFFFFFF00; for prefix 32 the result is 0xFFFFFFFF.
            var maskBytes = BitConverter.GetBytes((uint)~((1L << 32 - prefix) - 1L));
            Buffer.BlockCopy(addressBytes, 0, value, 0, 4);
            Buffer.BlockCopy(maskBytes, 0, value, 4, 4);
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpV4AddrMask, MemoryReference.Create(value));
        }

        /// <summary>
        /// Stores 17 bytes: the 16 address bytes in network order followed by the prefix length
        /// byte.
        /// </summary>
        internal static WfpValue CreateIpRangeV6(IPAddress address, byte prefixLength)
        {
            if (address.AddressFamily != AddressFamily.InterNetworkV6)
            {
                throw new ArgumentException(ErrorMessages.AddressFamilyMustBeInterNetworkV6);
            }

            var value = new byte[17];
            Buffer.BlockCopy(address.GetAddressBytes(), 0, value, 0, 16);
            value[16] = prefixLength;
            return new WfpIndirectValue(UnsafeNativeMethods.FwpDataType.FwpV6AddrMask, MemoryReference.Create(value));
        }
    }
}
