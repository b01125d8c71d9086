/*
 * Tests enum values for shared flag bits without boxing, using a delegate built once per enum type
 * that converts the value to long.
 */
using System;
using System.Reflection.Emit;

namespace WindowsService.Foundation.Common
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Returns true when any bit is set in both values, not only when all of right's bits are.
        /// For example, Read|Write tested against Write|Execute gives true, and a zero right always
        /// gives false.
        /// </summary>
        internal static bool HasFlags<TEnum>(this TEnum left, TEnum right) where TEnum : struct, Enum
        {
            var convertToLong = EnumConverter<TEnum>.ToLong;
            return (convertToLong(left) & convertToLong(right)) != 0L;
        }

        private static class EnumConverter<TEnum> where TEnum : struct, Enum
        {
            private static Func<T, long> ToLongFactory<T>() where T : struct, Enum
            {
                // Emits ldarg.0, conv.i8, ret, which widens the enum's underlying integer to long.
                var dm = new DynamicMethod("ConvertToLong", typeof(long), new[] { typeof(T) }, typeof(EnumConverter<T>).Module, true);
                var il = dm.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Conv_I8);
                il.Emit(OpCodes.Ret);
                return (Func<T, long>)dm.CreateDelegate(typeof(Func<T, long>));
            }

            internal static readonly Func<TEnum, long> ToLong = ToLongFactory<TEnum>();
        }
    }
}
