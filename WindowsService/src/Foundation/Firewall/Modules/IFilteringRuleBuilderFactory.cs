/*
 * Starts a filtering rule chain, taking the rule's description first.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IFilteringRuleBuilderFactory
    {
        IFilteringRuleBuilder CreateFilteringRule(string description);
    }
}
