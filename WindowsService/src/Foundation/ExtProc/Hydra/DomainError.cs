/*
 * Result codes 0 to 5 in order, then DomainFail set apart at 20.
 */
namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal enum DomainError
    {
        DomainSuccess = 0,
        DomainTimeout,
        DomainAddrFamily,
        DomainMemory,
        DomainNoData,
        DomainCanceled,
        DomainFail = 20,
    }
}
