using System;
using System.Net;
using System.Net.Sockets;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Provides <see cref="Field"/> with ip-address value.
    /// </summary>
    internal sealed class IpAddr : Field
    {
        internal IpAddr(Guid key)
            : base(key)
        { }


        /// <summary>
        /// Applies equal match type for <see cref="IpAddr"/> field and ip-address value.
        /// </summary>
        public static Condition operator ==(IpAddr field, IPAddress address)
        {
            // The address family of the value decides whether it is matched as IPv4 or IPv6.
            return new MatchCondition(field, MatchType.Equal, WfpValue.Create(address));
        }

        /// <summary>
        /// Applies not equal match type for <see cref="IpAddr"/> field and ip-address value.
        /// </summary>
        public static Condition operator !=(IpAddr field, IPAddress address)
        {
            return new MatchCondition(field, MatchType.NotEqual, WfpValue.Create(address));
        }

        /// <summary>
        /// Applies equal range ip-address match type for <see cref="IpAddr"/> field 
        /// and <see cref="IPAddress"/> value.
        /// </summary>
        /// <param name="address">A base network ip-address.</param>
        /// <param name="prefix">A mask length of base network ip-address.</param>
        public Condition In(IPAddress address, byte prefix)
        {
            // A range needs a family-specific value type, so only IPv4 and IPv6 are accepted; any
            // other family throws.
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                return new MatchCondition(this, MatchType.Equal, WfpValue.CreateIpRangeV4(address, prefix));
            }
            else if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return new MatchCondition(this, MatchType.Equal, WfpValue.CreateIpRangeV6(address, prefix));
            }

            throw new ArgumentOutOfRangeException("address", address, ErrorMessages.AddressFamilyIsNotSupported);
        }
    }
}
