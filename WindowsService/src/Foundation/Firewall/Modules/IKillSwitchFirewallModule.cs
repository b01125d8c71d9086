/*
 * Firewall module with Enable and Disable switches beyond the base contract.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IKillSwitchFirewallModule : IFirewallModule
    {
        void Enable();
        void Disable();
    }
}
