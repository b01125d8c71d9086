/*
 * Receives binding rules as a sequence, with Clear as the counterpart.
 */
using System.Collections.Generic;

namespace WindowsService.Foundation.Firewall.Rules
{
    internal interface IBindingRuleConsumer
    {
        void Consume(IEnumerable<BindingRule> rules);

        void Clear();
    }
}
