/*
 * Lets code write Direction == value or Direction != value, storing the Direction enum as its
 * unsigned 32-bit value in a match condition.
 */
using System;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.WfpInterop
{
    sealed class DirectionField : Field
    {
        internal DirectionField(Guid key) : base(key) { }

        public static Condition operator ==(DirectionField field, Direction value)
        {
            return new MatchCondition(field, MatchType.Equal, WfpValue.Create((uint)value));
        }

        public static Condition operator !=(DirectionField field, Direction value)
        {
            return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create((uint)value));
        }
    }
}
