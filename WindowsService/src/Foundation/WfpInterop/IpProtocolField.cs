using System;
using System.Net.Sockets;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides <see cref="Field"/> with ip-protocol <see cref="ProtocolType"/> value.
    /// </summary>
    internal sealed class IpProtocolField : Field
    {
        internal IpProtocolField(Guid key)
            : base(key)
        { }


        /// <summary>
        /// Applies equal match type for <see cref="IpProtocolField"/> field and <see cref="ProtocolType"/> value.
        /// </summary>
        public static Condition operator ==(IpProtocolField field, ProtocolType value)
        {
            // Rejects numbers that are not named ProtocolType members, or do not fit a byte, before
            // the value is narrowed to a byte.
            VerifyValue(value);

            // The value is narrowed to a byte, which is the width of the IP protocol number.
            return new MatchCondition(field, MatchType.Equal, WfpValue.Create((byte)value));
        }

        /// <summary>
        /// Applies not equal match type for <see cref="IpProtocolField"/> field and <see cref="ProtocolType"/> value.
        /// </summary>
        public static Condition operator !=(IpProtocolField field, ProtocolType value)
        {
            VerifyValue(value);

            return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create((byte)value));
        }


        internal static void VerifyValue(ProtocolType value)
        {
            // Enum.IsDefined also rejects a combination of values that matches no single named
            // member; named members outside 0-255 (Unknown, IPX, Spx) fit no IP protocol byte.
            if (!Enum.IsDefined(typeof(ProtocolType), value) || (int)value < 0 || (int)value > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", ErrorMessages.ProtocolTypeMustBeValidKnownProtocolType);
            }
        }
    }
}
