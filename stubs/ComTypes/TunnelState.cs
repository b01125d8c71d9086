// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

namespace Foundation.ExtProc.Hydra.ComTypes
{
    public enum TunnelState
    {
        TunnelStateIdle = 0,
        TunnelStateConnecting = 1,
        TunnelStateConnected = 2,
        TunnelStateDisconnected = 3,
    }
}
