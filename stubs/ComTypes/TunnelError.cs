// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

namespace Foundation.ExtProc.Hydra.ComTypes
{
    public enum TunnelError
    {
        TunnelErrorNone = 0,
        TunnelErrorConfig = 0xB4,
        TunnelErrorBroken = 0xB5,
        TunnelErrorConnect = 0xB6,
        TunnelErrorInternal = 0xB7,
        TunnelErrorServerAuth = 0xB8,
        TunnelErrorCannotSend = 0xB9,
        TunnelErrorTimeSkew = 0xBA,
        TunnelErrorDcnSrvSwitch = 0xBE,
        TunnelErrorDcnBlockedBw = 0xBF,
        TunnelErrorDcnBlockedAbuse = 0xC0,
        TunnelErrorDcnBlockedMalware = 0xC1,
        TunnelErrorDcnBlockedMisc = 0xC2,
        TunnelErrorDcnReqByCliapp = 0xC3,
        TunnelErrorDcnBlockedAuth = 0xC4,
        TunnelErrorDcnSrvFull = 0xC5,
    }
}
