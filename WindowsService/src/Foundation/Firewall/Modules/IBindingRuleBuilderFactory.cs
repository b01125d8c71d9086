/*
 * Starts binding rule chains; IFirewallModuleContext inherits this factory for modules.
 */
namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IBindingRuleBuilderFactory
    {
        IBindingRuleBuilder CreateBindingRule();
    }
}
