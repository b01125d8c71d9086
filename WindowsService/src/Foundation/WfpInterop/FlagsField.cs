using System;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides <see cref="Field"/> with flags-representing value.
    /// </summary>
    internal sealed class FlagsField : Field
    {
        internal FlagsField(Guid key)
            : base(key)
        { }


        /// <summary>
        /// Applies match type of container field that 
        /// performs bitwise AND and compares the result to zero.
        /// </summary>
        public Condition HasFlag(ConditionFlag value)
        {
            // Matches when at least one of the given bits is set, because the bitwise AND result
            // must be non-zero.
            return new MatchCondition(this, MatchType.AnyFlag, WfpValue.Create((uint)value));
        }

        /// <summary>
        /// Applies match type of container field that 
        /// performs bitwise AND and compares the result to the matching value. 
        /// All of the specified bits must be set. 
        /// For example, if the matching value is 0x00004016, the 4016 bit and the 4000 bit must both be set.
        /// </summary>
        public Condition AllFlags(ConditionFlag value)
        {
            // Matches only when every given bit is set.
            return new MatchCondition(this, MatchType.AllFlags, WfpValue.Create((uint)value));
        }

        /// <summary>
        /// Applies match type of container field that 
        /// performs bitwise AND and compares the result to zero. 
        /// None of the specified bits must be set. 
        /// For example, if the matching value is 4000 and the 4000 bit is not set, the result is true.
        /// </summary>
        public Condition NoFlags(ConditionFlag value)
        {
            // Matches only when none of the given bits is set.
            return new MatchCondition(this, MatchType.NoFlags, WfpValue.Create((uint)value));
        }
    }
}
