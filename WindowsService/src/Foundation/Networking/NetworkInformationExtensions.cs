/*
 * Gives IP addresses and unicast address entries short checks for address family, the wildcard
 * address and loopback.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WindowsService.Foundation.Networking
{
    /// <summary>
    /// Provides useful extensions methods for dealing with network information.
    /// </summary>
    internal static class NetworkInformationExtensions
    {
        internal static bool IsAny(this UnicastIPAddressInformation addressInfo)
        {
            var address = addressInfo?.Address;
            return Equals(address, IPAddress.Any) || Equals(address, IPAddress.IPv6Any);
        }

        internal static bool IsAny(this IPAddress address)
        {
            return Equals(address, IPAddress.Any) || Equals(address, IPAddress.IPv6Any);
        }

        internal static bool IsIpV4(this IPAddress address)
        {
            // The null-conditional makes a null address compare as null against the family and
            // return false instead of throwing.
            return address?.AddressFamily == AddressFamily.InterNetwork;
        }

        internal static bool IsIpV6(this IPAddress address)
        {
            return address?.AddressFamily == AddressFamily.InterNetworkV6;
        }

        internal static bool IsLoopback(this IPAddress address)
        {
            // This check hands its argument straight to IPAddress.IsLoopback, which throws
            // ArgumentNullException on null, so callers must pass an address.
            return IPAddress.IsLoopback(address);
        }

        internal static bool Match(this IPAddress address, AddressFamily addressFamily)
        {
            return address?.AddressFamily == addressFamily;
        }
    }
}
