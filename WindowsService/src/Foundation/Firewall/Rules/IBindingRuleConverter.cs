/*
 * Turns one BindingRule into an array of native rules, covariant in TRule.
 */
namespace WindowsService.Foundation.Firewall.Rules
{
    internal interface IBindingRuleConverter<out TRule>
    {
        TRule[] Convert(BindingRule rule);
    }
}
