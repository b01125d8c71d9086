/*
 * In, Out and Both equal NF_DIRECTION's 1, 2 and 3; None is 0.
 */
namespace WindowsService.Foundation.Firewall.Rules
{
    public enum FilteringRuleDirection
    {
        None,

        In,

        Out,

        Both
    }
}
