// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

namespace Foundation.ExtProc.Hydra.ComTypes
{
    public enum DomainError
    {
        DomainSuccess = 0,
        DomainTimeout = 1,
        DomainAddrFamily = 2,
        DomainMemory = 3,
        DomainNoData = 4,
        DomainCanceled = 5,
        DomainFail = 20,
    }
}
