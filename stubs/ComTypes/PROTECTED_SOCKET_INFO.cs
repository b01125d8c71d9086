// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PROTECTED_SOCKET_INFO
    {
        /// <summary>
        /// The duplicated socket's protocol information (WSAPROTOCOL_INFOW) for the process given.
        /// </summary>
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        public byte[] ProtocolInfo;

        /// <summary>
        /// The engine's id of the socket, passed back to ReleaseProtectedSocket.
        /// </summary>
        public uint Handle;
    }
}
