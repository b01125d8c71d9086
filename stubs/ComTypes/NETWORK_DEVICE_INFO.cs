// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

namespace Foundation.ExtProc.Hydra.ComTypes
{
    /// <summary>
    /// VirtualAdapterIndex is uint.MaxValue when there is no virtual adapter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NETWORK_DEVICE_INFO
    {
        public NetworkDevice NetDeviceType;
        public uint PrimaryAdapterIndex;
        public uint VirtualAdapterIndex;
    }
}
