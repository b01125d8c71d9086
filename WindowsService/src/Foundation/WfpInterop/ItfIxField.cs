using System;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides <see cref="Field"/> with network interface index value.
    /// </summary>
    internal sealed class ItfIxField : Field
    {
        internal ItfIxField(Guid key)
            : base(key)
        { }


        /// <summary>
        /// Applies equal range match type for value and field.
        /// </summary>
        public static Condition operator ==(ItfIxField field, uint value)
        {
            // An interface index is matched as a 32-bit unsigned value.
            return new MatchCondition(field, MatchType.Equal, WfpValue.Create(value));
        }

        /// <summary>
        /// Applies not equal range match type for value and field.
        /// </summary>
        public static Condition operator !=(ItfIxField field, uint value)
        {
            return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(value));
        }
    }
}
