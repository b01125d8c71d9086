// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    /// <summary>
    /// Received (Rx) and sent (Tx) byte counts, each split into high and low 32 bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TRAFFIC_COUNTERS
    {
        public uint RxHi;
        public uint RxLo;
        public uint TxHi;
        public uint TxLo;
    }
}
