using System;
using System.Linq;
using WindowsService.Foundation.Firewall.Modules;
using WindowsService.Foundation.Firewall.NetFilter;
using WindowsService.Foundation.Firewall.Rules;
using WindowsService.Foundation.Vpn.Hydra;

namespace WindowsService.Foundation.Firewall
{
    /// <summary>
    /// Owns the firewall modules: starts the driver, gives each module the shared context and
    /// passes the rules of all modules to the rule consumers as one set.
    /// </summary>
    internal sealed class Firewall : IFirewall
    {
        private readonly IFirewallModuleContextInternal context;
        private readonly INetFilterSdkService netFilterSdkService;
        private readonly IFilteringRuleConsumer filteringRuleConsumer;
        private readonly IBindingRuleConsumer bindingRuleConsumer;
        private readonly IFirewallModule[] modules;

        public Firewall(IFirewallModuleContextInternal context,
                        INetFilterSdkService netFilterSdkService,
                        IFilteringRuleConsumer filteringRuleConsumer,
                        IBindingRuleConsumer bindingRuleConsumer,
                        IHydraConsumeFirewallRules hydraFirewallModule,
                        IKillSwitchFirewallModule killSwitchFirewallModule)
        {
            this.context = context;
            this.netFilterSdkService = netFilterSdkService;
            this.filteringRuleConsumer = filteringRuleConsumer;
            this.bindingRuleConsumer = bindingRuleConsumer;
            // The driver takes the first rule that matches, so the permits come ahead of the kill
            // switch's block rule.
            modules = new IFirewallModule[] { hydraFirewallModule, killSwitchFirewallModule };

            foreach (var module in modules)
            {
                module.StateChanged += OnModuleStateChanged;
            }
        }

        public event EventHandler CriticalModuleActivated;

        public bool IsActive => modules.Any(x => x.State == State.Active);

        /// <summary>
        /// Modules get the context only after the driver has started, so their rules can reach it.
        /// </summary>
        public void Initialize()
        {
            context.Owner = this;
            netFilterSdkService.Initialize();

            foreach (var module in modules)
            {
                module.Initialize(context);
            }
        }

        /// <summary>
        /// Rules are passed in module order; an empty set clears the consumer's rules.
        /// </summary>
        public void UpdateRules()
        {
            var filteringRules = modules.SelectMany(x => x.FilteringRules).ToArray();
            var bindingRules = modules.SelectMany(x => x.BindingRules).ToArray();

            if (filteringRules.Any())
            {
                filteringRuleConsumer.Consume(filteringRules);
            }
            else
            {
                filteringRuleConsumer.Clear();
            }

            if (bindingRules.Any())
            {
                bindingRuleConsumer.Consume(bindingRules);
            }
            else
            {
                bindingRuleConsumer.Clear();
            }
        }

        private void OnModuleStateChanged(object sender, ModuleStateChangedArgs e)
        {
            if (e.State == State.Active &&
                Attribute.IsDefined(sender.GetType(), typeof(NetfilterSdkCriticalAttribute)))
            {
                CriticalModuleActivated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
