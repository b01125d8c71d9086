/*
 * Reads structures, strings, enums and C booleans out of unmanaged memory through Marshal. The
 * array copies step through memory with Offset by the marshaled size of T, so element i is read
 * from source + i * Marshal.SizeOf(T). The enum reader chooses its read width from the enum's
 * underlying type.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace WindowsService.Foundation.Common.Extension
{
    internal static class MarshalExtensions
    {
        internal static T PtrToStructure<T>(this IntPtr pointer)
        {
            return (T)Marshal.PtrToStructure(pointer, typeof(T));
        }

        internal static string PtrToUnicodeString(this IntPtr pointer)
        {
            return Marshal.PtrToStringUni(pointer);
        }

        internal static string PtrToUnicodeString(this IntPtr pointer, int length)
        {
            return Marshal.PtrToStringUni(pointer, length);
        }

        /// <summary>
        /// Adds in 64-bit arithmetic; the IntPtr constructor then needs the sum to fit the process
        /// pointer size.
        /// </summary>
        internal static IntPtr Offset(this IntPtr pointer, long offset)
        {
            return new IntPtr(pointer.ToInt64() + offset);
        }

        /// <summary>
        /// Fills the whole destination; with a 12-byte marshaled struct, the third element is read
        /// at source + 24.
        /// </summary>
        internal static void CopyTo<T>(this IntPtr source, T[] destination)
        {
            IntPtr addr = source;
            for (long i = 0; i < destination.Length; ++i)
            {
                destination[i] = addr.PtrToStructure<T>();
                addr = addr.Offset(Marshal.SizeOf(typeof(T)));
            }
        }

        /// <summary>
        /// Copies only the first count elements; count must not exceed destination.Length.
        /// </summary>
        internal static void CopyTo<T>(this IntPtr source, T[] destination, long count)
        {
            IntPtr addr = source;
            for (long i = 0; i < count; ++i)
            {
                destination[i] = addr.PtrToStructure<T>();
                addr = addr.Offset(Marshal.SizeOf(typeof(T)));
            }
        }

        internal static TEnum PtrToEnumValue<TEnum>(this IntPtr source)
            where TEnum : Enum
        {
            Type enumType = typeof(TEnum);
            Type underlyingType = Enum.GetUnderlyingType(enumType);
            int enumStorageSize = Marshal.SizeOf(underlyingType);

            // Maps storage size to a read of that width: an enum based on byte reads one byte, and
            // one based on long or ulong reads eight.
            return enumStorageSize switch
            {
                1 => (TEnum)Enum.ToObject(enumType, Marshal.ReadByte(source)),
                2 => (TEnum)Enum.ToObject(enumType, Marshal.ReadInt16(source)),
                4 => (TEnum)Enum.ToObject(enumType, Marshal.ReadInt32(source)),
                8 => (TEnum)Enum.ToObject(enumType, Marshal.ReadInt64(source)),
                _ => throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Invalid enum '{0}' base type ('{1}') size ({2} bytes)." +
                    " Should be either 1, 2, 4 or 8 bytes.", enumType.Name, underlyingType.Name, enumStorageSize))
            };            
        }

        /// <summary>
        /// Reads four bytes, unlike PtrToBoolean below, which reads one; any non-zero value is
        /// true.
        /// </summary>
        internal static bool PtrToBool(this IntPtr source)
        {
            // C: typedef int BOOL;
            return Marshal.ReadInt32(source) != 0;
        }

        internal static bool PtrToBoolean(this IntPtr source)
        {
            // C: typedef unsigned char BOOLEAN;
            return Marshal.ReadByte(source) != 0;
        }
    }
}
