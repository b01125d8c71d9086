using System;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides <see cref="Field"/> with network port value.
    /// </summary>
    internal sealed class PortField : Field
    {
        internal PortField(Guid key)
            : base(key)
        { }


        /// <summary>
        /// Applies equal match type for network port and container field.
        /// </summary>
        public static Condition operator ==(PortField field, ushort value)
        {
            // Ports are matched as 16-bit unsigned values.
            return new MatchCondition(field, MatchType.Equal, WfpValue.Create(value));
        }

        /// <summary>
        /// Applies not equal match type for network port and container field.
        /// </summary>
        public static Condition operator !=(PortField field, ushort value)
        {
            return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(value));
        }
    }
}
