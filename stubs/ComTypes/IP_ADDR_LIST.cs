// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [Guid("306b3c88-2543-4a44-8d7e-4f3eb2a99f43")]
    [StructLayout(LayoutKind.Sequential)]
    public struct IP_ADDR_LIST
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string HostName;

        public DomainError DomainError;

        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        public IP_ADDR_INFO[] Addresses;
    }
}
