/*
 * Maps one FilteringRule to a sequence of TRule, so one rule can yield several.
 */
using System.Collections.Generic;

namespace WindowsService.Foundation.Firewall.Rules
{
    internal interface IFilteringRuleConverter<out TRule>
    {
        IEnumerable<TRule> Convert(FilteringRule rule);
    }
}
