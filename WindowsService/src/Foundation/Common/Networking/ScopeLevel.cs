/*
 * Scope levels with sparse fixed values from 1 to 14; no member is 0.
 */
namespace WindowsService.Foundation.Common.Networking
{
    internal enum ScopeLevel
    {
        Interface = 1,
        Link = 2,
        Subnet = 3,
        Admin = 4,
        Site = 5,
        Organization = 8,
        Global = 14
    }
}
