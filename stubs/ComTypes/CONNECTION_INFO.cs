// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CONNECTION_INFO
    {
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        public IP_ADDR_LIST[] Connected;

        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        public IP_ADDR_LIST[] Failed;
    }
}
