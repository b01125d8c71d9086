/*
 * Firewall module with Enable and Disable switches beyond IFirewallModule.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IBlockICMPModule : IFirewallModule
    {
        void Enable();

        void Disable();
    }
}
