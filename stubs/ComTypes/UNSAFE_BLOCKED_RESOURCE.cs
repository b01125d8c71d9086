// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UNSAFE_BLOCKED_RESOURCE
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string resource;

        [MarshalAs(UnmanagedType.BStr)]
        public string category_label;

        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public string[] sources;

        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public string[] custom_labels;

        public int proto;
        public int action;
        public int category_id;
        public int n_custom_labels;
        public int n_sources;
        public int port;
        public int type;
    }
}
