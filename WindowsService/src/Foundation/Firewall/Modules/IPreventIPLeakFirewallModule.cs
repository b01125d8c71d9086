/*
 * Firewall module switched by Enable and Disable, like the kill switch module.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IPreventIPLeakFirewallModule : IFirewallModule
    {
        void Enable();

        void Disable();
    }
}
