/*
 * Firewall module that takes its bypass process names as a string array.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IBypassProcessesFirewallModule : IFirewallModule
    {
        void UpdateBypassProcesses(string[] processes);
    }
}
