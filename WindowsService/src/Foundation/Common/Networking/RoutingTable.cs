/*
 * Static wrappers over the native IP helper routing calls. They cover finding the best interface
 * for a destination, adding and deleting routes, reading the default gateway, and reading or
 * changing per-family interface settings. Every native call's result passes through ThrowIfError,
 * so a failure surfaces as an exception. Rows are always initialized by the native Initialize call
 * before selected fields are overwritten. ConvertSocketAddress builds every address field these
 * calls write, and it only accepts IPv4 and IPv6.
 */
using System.Net;
using System.Net.Sockets;
using WindowsService.Foundation.Common.Interop;


namespace WindowsService.Foundation.Common.Networking
{
    internal static class RoutingTable
    {
        internal static NetworkInterfaceIndex GetBestInterfaceForAddress(IPAddress remote)
        {
            // The address is wrapped in an endpoint with port 0 and serialized to raw
            // socket-address bytes, because the native call takes a sockaddr and not an IPAddress.
            var result = UnsafeNativeMethods.GetBestInterfaceEx(
                new IPEndPoint(remote, 0).Serialize().ToBytes(),
                out var index);

            NetworkErrorExtensions.ThrowIfError(result);

            return new NetworkInterfaceIndex(index);
        }


        internal static void AddRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex, int metric)
        {
            // Initializing first fills every field the code below does not set with the native
            // defaults.
            UnsafeNativeMethods.InitializeIpForwardEntry(out var forwardRow);

            forwardRow.InterfaceIndex = (uint)interfaceIndex.Index;
            forwardRow.DestinationPrefix.Prefix = ConvertSocketAddress(destinationNetwork.Prefix);
            forwardRow.DestinationPrefix.PrefixLength = destinationNetwork.PrefixLength;
            forwardRow.NextHop = ConvertSocketAddress(gateway);
            // Routes are tagged NETMGMT; DeleteRoute sets the same protocol along with the same
            // prefix, gateway and interface. A negative metric wraps to a large unsigned value in
            // the cast below.
            forwardRow.Protocol = UnsafeNativeMethods.NL_ROUTE_PROTOCOL.NETMGMT;
            forwardRow.Metric = (uint)metric;

            var result = UnsafeNativeMethods.CreateIpForwardEntry2(ref forwardRow);
            NetworkErrorExtensions.ThrowIfError(result);
        }


        internal static void DeleteRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex)
        {
            UnsafeNativeMethods.InitializeIpForwardEntry(out var forwardRow);

            forwardRow.InterfaceIndex = (uint)interfaceIndex.Index;
            forwardRow.DestinationPrefix.Prefix = ConvertSocketAddress(destinationNetwork.Prefix);
            forwardRow.DestinationPrefix.PrefixLength = destinationNetwork.PrefixLength;

            // Note that the gateway must be set to the value with which the route was added. Otherwise, route deletion fails.
            forwardRow.NextHop = ConvertSocketAddress(gateway);
            // Kept identical to the protocol AddRoute uses.
            forwardRow.Protocol = UnsafeNativeMethods.NL_ROUTE_PROTOCOL.NETMGMT;

            var result = UnsafeNativeMethods.DeleteIpForwardEntry2(ref forwardRow);
            NetworkErrorExtensions.ThrowIfError(result);
        }

        internal static NetworkInterfaceManagementInfo GetInterfaceInfo(NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily)
            => new NetworkInterfaceManagementInfo(GetInterface(interfaceIndex, addressFamily));


        internal static IPAddress GetDefaultGatewayAddress(AddressFamily addressFamily)
        {
            foreach (var row in UnsafeNativeMethods.EnumIpForwardTable(addressFamily))
            {
                var prefix = row.DestinationPrefix;
                // Skips every row that is not a zero-length prefix of the requested family before
                // the address check.
                if (prefix.PrefixLength != 0 || prefix.Prefix.si_family != (ushort)addressFamily)
                {
                    continue;
                }

                switch (addressFamily)
                {
                    case AddressFamily.InterNetwork:
                        if (prefix.Prefix.Ipv4.sin_addr.ToIPAddress().Equals(IPAddress.Any))
                        {
                            return row.NextHop.Ipv4.sin_addr.ToIPAddress();
                        }
                        break;
                    case AddressFamily.InterNetworkV6:
                        if (prefix.Prefix.Ipv6.sin6_addr.ToIPAddress().Equals(IPAddress.IPv6Any))
                        {
                            return row.NextHop.Ipv6.sin6_addr.ToIPAddress();
                        }
                        break;
                }
            }

            return addressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any;
        }


        /// <summary>
        /// Writes a freshly initialized row with only the family, the index and a zero
        /// DisableDefaultRoutes set.
        /// </summary>
        internal static void DisableIgnoringDefaultRoutes(NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily)
        {
            UnsafeNativeMethods.InitializeIpInterfaceEntry(out var interfaceRow);

            interfaceRow.Family = (ushort)addressFamily;
            interfaceRow.InterfaceIndex = (uint)interfaceIndex.Index;
            interfaceRow.DisableDefaultRoutes = 0;

            var result = UnsafeNativeMethods.SetIpInterfaceEntry(ref interfaceRow);
            NetworkErrorExtensions.ThrowIfError(result);
        }


        /// <summary>
        /// Family and interface index are the two keys the native lookup uses; all other fields
        /// come back filled by GetIpInterfaceEntry.
        /// </summary>
        static UnsafeNativeMethods.MIB_IPINTERFACE_ROW GetInterface(NetworkInterfaceIndex interfaceIndex, AddressFamily addressFamily)
        {
            UnsafeNativeMethods.InitializeIpInterfaceEntry(out var interfaceRow);

            interfaceRow.Family = (ushort)addressFamily;
            interfaceRow.InterfaceIndex = (uint)interfaceIndex.Index;

            var result = UnsafeNativeMethods.GetIpInterfaceEntry(ref interfaceRow);
            NetworkErrorExtensions.ThrowIfError(result);

            return interfaceRow;
        }
        
        
        /// <summary>
        /// The family is written both to the union's own field and to the chosen IPv4 or IPv6
        /// member. Any other family throws NotSupportedException naming that family.
        /// </summary>
        static UnsafeNativeMethods.SOCKADDR_INET ConvertSocketAddress(IPAddress address)
        {
            var socketAddress = default(UnsafeNativeMethods.SOCKADDR_INET);
            socketAddress.si_family = (ushort)address.AddressFamily;
            switch (address.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    socketAddress.Ipv4.sin_addr = UnsafeNativeMethods.IN_ADDR.Create(address);
                    socketAddress.Ipv4.sin_family = socketAddress.si_family;
                    break;
                case AddressFamily.InterNetworkV6:
                    socketAddress.Ipv6.sin6_addr = UnsafeNativeMethods.IN6_ADDR.Create(address);
                    socketAddress.Ipv6.sin6_family = socketAddress.si_family;
                    break;
                default:
                {
                    throw new System.NotSupportedException(address.AddressFamily.ToString());
                }
            }

            return socketAddress;
        }
    }
}
