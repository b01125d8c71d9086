/*
 * Creates one UltimateGuard and one FirewallRuleChangeObserver on first request, keeps them in
 * static fields, and returns those same instances on later calls.
 */
namespace WindowsService.Foundation.Wfp
{
    internal static class GuardProvider
    {
        private static UltimateGuard ultimateGuard;
        private static FirewallRuleChangeObserver firewallRuleChangeObserver;

        internal static UltimateGuard GetUltimateGuard()
        {
            return ultimateGuard ?? (ultimateGuard = new UltimateGuard());
        }

        internal static FirewallRuleChangeObserver GetFirewallRuleChangeObserver()
        {
            return firewallRuleChangeObserver ?? (firewallRuleChangeObserver = new FirewallRuleChangeObserver());
        }
    }
}
