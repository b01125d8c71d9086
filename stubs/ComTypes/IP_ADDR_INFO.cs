// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [Guid("84562dd0-3d74-4e1e-b86f-78bcd8fe7fc3")]
    [StructLayout(LayoutKind.Sequential)]
    public struct IP_ADDR_INFO
    {
        /// <summary>
        /// A VARIANT: the address as text, or an IPv4 address as a 32-bit integer (int or uint).
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public object Address;

        public ConnectionState State;

        public int ErrorDetail;
    }
}
