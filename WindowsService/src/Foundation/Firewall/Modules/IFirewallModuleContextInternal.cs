/*
 * Adds a settable Owner firewall to the module context.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IFirewallModuleContextInternal : IFirewallModuleContext
    {
        IFirewall Owner { get; set; }
    }
}
