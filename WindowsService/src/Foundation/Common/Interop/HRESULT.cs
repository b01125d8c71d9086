using System;
using System.Runtime.InteropServices;

namespace WindowsService.Foundation.Common.Interop
{
    /// <summary>
    /// A COM result code: the top bit marks a failure and bits 16 to 28 hold the facility. Two
    /// values are equal when their codes are.
    /// </summary>
    internal readonly struct HRESULT
    {
        internal static readonly HRESULT E_NOINTERFACE = new HRESULT(unchecked((int)0x80004002));

        internal static readonly HRESULT MK_E_UNAVAILABLE = new HRESULT(unchecked((int)0x800401E3));

        internal static readonly HRESULT RPC_E_DISCONNECTED = new HRESULT(unchecked((int)0x80010108));

        private readonly int value;

        internal HRESULT(int value)
        {
            this.value = value;
        }

        internal Facility Facility => (Facility)((value >> 16) & 0x1FFF);

        internal bool Failed => value < 0;

        /// <summary>
        /// The exception the runtime maps this code to; null for a success code.
        /// </summary>
        internal Exception GetException() => Marshal.GetExceptionForHR(value);

        public static bool operator ==(HRESULT left, HRESULT right) => left.value == right.value;

        public static bool operator !=(HRESULT left, HRESULT right) => left.value != right.value;

        /// <summary>
        /// HRESULT_FROM_WIN32: zero and negative codes pass unchanged, others keep their low 16 bits
        /// under the Win32 facility with the failure bit set.
        /// </summary>
        public static explicit operator HRESULT(Win32Error error)
        {
            return error.Value <= 0
                ? new HRESULT(error.Value)
                : new HRESULT(unchecked((int)(((uint)error.Value & 0xFFFF) | ((uint)Facility.Win32 << 16) | 0x80000000)));
        }

        public override bool Equals(object obj) => obj is HRESULT other && other.value == value;

        public override int GetHashCode() => value;
    }
}
