// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct VERSION_INFO
    {
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI2)]
        public ushort[] ProductVersion;
    }
}
