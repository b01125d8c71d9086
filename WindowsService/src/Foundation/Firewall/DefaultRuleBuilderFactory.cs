using WindowsService.Foundation.Firewall.Modules;
using WindowsService.Foundation.Firewall.Rules;

namespace WindowsService.Foundation.Firewall
{
    /// <summary>
    /// Provides a default implementation of filtering and binding rule builder factory.
    /// </summary>
    internal sealed class DefaultRuleBuilderFactory : IFilteringRuleBuilderFactory, IBindingRuleBuilderFactory
    {
        /// <summary>
        /// Each call returns a fresh builder, because a builder holds and mutates a single rule
        /// instance.
        /// </summary>
        public IBindingRuleBuilder CreateBindingRule()
        {
            return new BindingRuleBuilder();
        }

        /// <summary>
        /// The description is fixed when the rule is created and cannot be changed later through
        /// the builder.
        /// </summary>
        public IFilteringRuleBuilder CreateFilteringRule(string description)
        {
            return FilteringRuleBuilder.Create(description);
        }
    }
}
