/*
 * Extension helpers over NetworkInterface. They classify an interface (up, loopback or tunnel),
 * pull address and IP property collections from GetIPProperties, and resolve the interface index.
 * Resolving the index prefers IPv4 properties and falls back to IPv6. Match builds on that
 * resolution to compare an interface against a known NetworkInterfaceIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;


namespace WindowsService.Foundation.Common.Networking
{
    internal static class NetworkInterfaceExtensions
    {

        /// <summary>
        /// An interface type value that has no named member in the enum; IsTunnel treats it as a
        /// tunnel.
        /// </summary>
        const NetworkInterfaceType OpenVpnProprietaryVirtual = (NetworkInterfaceType)53;


        internal static bool IsUp(this NetworkInterface networkInterface)
            => networkInterface.OperationalStatus == OperationalStatus.Up;


        internal static bool IsLoopback(this NetworkInterface networkInterface)
            => networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback;


        internal static bool IsTunnel(this NetworkInterface networkInterface)
            => IsTunnel(networkInterface.NetworkInterfaceType, networkInterface.Description);


        /// <summary>
        /// Returns true for the three tunnel-like types first; any other type counts only if the
        /// description contains "TAP". That check is case-sensitive, so "tap" does not match, and a
        /// null description throws.
        /// </summary>
        internal static bool IsTunnel(NetworkInterfaceType type, string description)
        {
            switch (type)
            {
                case NetworkInterfaceType.Ppp: return true;
                case NetworkInterfaceType.Tunnel: return true;
                case OpenVpnProprietaryVirtual: return true;
            };

            if (description.Contains("TAP"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Each of these helpers calls GetIPProperties afresh, so repeated calls do not share one
        /// snapshot.
        /// </summary>
        internal static IEnumerable<UnicastIPAddressInformation> GetIpAddresses(this NetworkInterface networkInterface)
            => networkInterface.GetIPProperties().UnicastAddresses;


        internal static IEnumerable<GatewayIPAddressInformation> GetGatewayAddresses(this NetworkInterface networkInterface)
            => networkInterface.GetIPProperties().GatewayAddresses;


        internal static IEnumerable<IPAddress> GetDhcpServerAddresses(this NetworkInterface networkInterface)
            => networkInterface.GetIPProperties().DhcpServerAddresses;


        internal static IPv4InterfaceProperties GetIPv4Properties(this NetworkInterface networkInterface)
            => networkInterface.GetIPProperties().GetIPv4Properties();


        /// <summary>
        /// Returns false with properties null when the interface lacks IPv4, so callers never read
        /// properties from an unsupported family.
        /// </summary>
        internal static bool TryGetIPv4Properties(this NetworkInterface networkInterface, out IPv4InterfaceProperties properties)
        {
            properties = null;
            if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
            {
                properties = networkInterface.GetIPv4Properties();
                return true;
            }

            return false;
        }


        internal static IPv6InterfaceProperties GetIPv6Properties(this NetworkInterface networkInterface)
            => networkInterface.GetIPProperties().GetIPv6Properties();


        /// <summary>
        /// The IPv6 counterpart of TryGetIPv4Properties, with the same null-on-false contract.
        /// </summary>
        internal static bool TryGetIPv6Properties(this NetworkInterface networkInterface, out IPv6InterfaceProperties properties)
        {
            properties = null;
            if (networkInterface.Supports(NetworkInterfaceComponent.IPv6))
            {
                properties = networkInterface.GetIPv6Properties();
                return true;
            }

            return false;
        }


        /// <summary>
        /// On failure the index is left at int.MaxValue. For an interface supporting both families,
        /// the IPv4 index is returned and IPv6 is never queried.
        /// </summary>
        internal static bool TryGetIndex(this NetworkInterface networkInterface, out NetworkInterfaceIndex index)
        {
            index = (NetworkInterfaceIndex)int.MaxValue;
            if (networkInterface.TryGetIPv4Properties(out var ipv4Properties))
            {
                index = new NetworkInterfaceIndex(ipv4Properties.Index);
                return true;
            }

            if (networkInterface.TryGetIPv6Properties(out var ipv6Properties))
            {
                index = new NetworkInterfaceIndex(ipv6Properties.Index);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns false when no index can be resolved, rather than comparing the int.MaxValue
        /// placeholder against the requested index.
        /// </summary>
        internal static bool Match(this NetworkInterface networkInterface, NetworkInterfaceIndex index)
        {
            if (!networkInterface.TryGetIndex(out var actualIndex))
            {
                return false;
            }

            return actualIndex == index;
        }
    }
}
