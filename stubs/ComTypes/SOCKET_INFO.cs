// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [Guid("b427d7d0-ccbc-4157-bd65-323832c26599")]
    [StructLayout(LayoutKind.Sequential)]
    public struct SOCKET_INFO
    {
        /// <summary>
        /// The raw socket address (sockaddr) of the local end.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        public byte[] SockAddr;

        public byte Protocol;
    }
}
