/*
 * Base type for filter conditions: each subclass either fills one native FwpmFilterCondition0 or
 * produces a condition buffer, and & joins any two conditions into a ConjunctionCondition.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.WfpInterop
{
    abstract class Condition
    {
        internal abstract void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0);

        internal abstract FwpmConditionPtr CreateConditionPtr();

        public static Condition operator &(Condition left, Condition right)
        {
            return new ConjunctionCondition(left, right);
        }
    }
}
