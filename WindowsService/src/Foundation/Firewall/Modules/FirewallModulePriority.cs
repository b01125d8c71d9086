/*
 * Two priority levels: Protocol as 0 and Feature as 1.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal enum FirewallModulePriority
    {
        Protocol = 0,
        Feature = 1        
    }
}
