/*
 * Receives filtering rules as a sequence, with Clear as the counterpart.
 */
using System.Collections.Generic;

namespace WindowsService.Foundation.Firewall.Rules
{
    internal interface IFilteringRuleConsumer
    {
        void Consume(IEnumerable<FilteringRule> rules);

        void Clear();
    }
}
