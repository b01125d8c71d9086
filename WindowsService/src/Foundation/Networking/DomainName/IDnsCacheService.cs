/*
 * Single-operation service for clearing the DNS cache.
 */
namespace WindowsService.Foundation.Networking.DomainName
{
    internal interface IDnsCacheService
    {
        void ClearCache();
    }
}
