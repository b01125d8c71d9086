/*
 * Turns domain binding rules into native binding-rule entries using the injected converter and
 * hands the whole batch to the SDK service, which deletes the existing binding rules and adds the
 * new ones; Clear removes them through the same service.
 */
using System;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Rules;
using System.Collections.Generic;
using System.Linq;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConsumer : IBindingRuleConsumer
    {
        private readonly INetFilterSdkService netFilterSdkService;
        private readonly IBindingRuleConverter<NF_BINDING_RULE> ruleConverter;

        public NetFilterSdkBindingRuleConsumer(INetFilterSdkService netFilterSdkService,
                                               IBindingRuleConverter<NF_BINDING_RULE> ruleConverter)
        {
            this.netFilterSdkService = netFilterSdkService;
            this.ruleConverter = ruleConverter;
        }

        public void Consume(IEnumerable<BindingRule> rules)
        {
            // One rule can yield several entries, one per local port. An empty input gives an
            // empty array, and SetBindingRules then deletes the existing rules and adds none.
            NF_BINDING_RULE[] convertedRules = rules.SelectMany(x => ruleConverter.Convert(x)).ToArray();
            netFilterSdkService.SetBindingRules(convertedRules);
        }

        public void Clear()
        {
            netFilterSdkService.DeleteBindingRules();
        }

    }
}
