/*
 * Turns domain filtering rules into native extended rule entries and installs the whole batch
 * through the SDK service in one call; Clear deletes the installed filtering rules through the
 * same service.
 */
using System;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Rules;
using System.Collections.Generic;
using System.Linq;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkFilteringRuleConsumer : IFilteringRuleConsumer
    {
        private readonly INetFilterSdkService netFilterSdkService;
        private readonly IFilteringRuleConverter<NF_RULE_EX> ruleConverter;

        public NetFilterSdkFilteringRuleConsumer(INetFilterSdkService netFilterSdkService,
                                                 IFilteringRuleConverter<NF_RULE_EX> ruleConverter)
        {
            this.netFilterSdkService = netFilterSdkService;
            this.ruleConverter = ruleConverter;
        }

        public void Consume(IEnumerable<FilteringRule> rules)
        {
            // SelectMany with ToArray enumerates each converter result here, so lazily built
            // sequences are materialised before the native call. A rule with ports can add several
            // entries.
            NF_RULE_EX[] convertedRules = rules.SelectMany(x => ruleConverter.Convert(x)).ToArray();
            netFilterSdkService.SetFilteringRules(convertedRules);
        }

        public void Clear()
        {
            netFilterSdkService.DeleteFilteringRules();
        }

    }
}
