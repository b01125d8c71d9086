/*
 * Layers lookups over an interface catalog: find an interface by index, find the current primary
 * interface, detect active tunnels and collect addresses of interfaces that are up. Every method
 * calls the catalog's GetAllNetworkInterfaces again, so nothing is cached between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Networking
{
    internal static class NetworkInterfaceCatalogExtensions
    {
        internal static bool TryGetNetworkInterface(this INetworkInterfaceCatalog catalog, NetworkInterfaceIndex index, out NetworkInterface networkInterface)
        {
            // Takes the first interface whose Match accepts the index; the out value is null and
            // the result false when none does.
            networkInterface = catalog.GetAllNetworkInterfaces().FirstOrDefault(i => i.Match(index));
            return networkInterface != null;
        }

        internal static bool HasPrimaryNetworkInterface(this INetworkInterfaceCatalog catalog)
        {
            NetworkInterface networkInterface;
            return catalog.TryGetCurrentPrimaryNetworkInterface(out networkInterface);
        }

        internal static bool TryGetCurrentPrimaryNetworkInterface(this INetworkInterfaceCatalog catalog, out NetworkInterface networkInterface)
        {
            return catalog.TryGetCurrentPrimaryNetworkInterface(true, out networkInterface);
        }

        internal static bool TryGetCurrentPrimaryNetworkInterface(this INetworkInterfaceCatalog catalog, bool hardwareOnly, out NetworkInterface networkInterface)
        {
            networkInterface = null;

            NetworkInterfaceIndex index;
            // Without a primary index the method returns false before querying the catalog, with
            // the out value already null.
            if (!NetworkExtension.TryGetPrimaryNetworkInterfaceIndex(out index))
            {
                return false;
            }

            if (hardwareOnly)
            {
                // Swaps the primary index for the one GetTheLowestInterfaceInStack returns, so the
                // lookup below targets that interface.
                index = index.GetTheLowestInterfaceInStack();
            }

            // The interface must also be up and not loopback; an index matching only a down
            // interface still yields false.
            networkInterface = catalog.GetAllNetworkInterfaces().FirstOrDefault(i => i.Match(index) && i.IsUp() && !i.IsLoopback());
            return networkInterface != null;
        }

        internal static bool HasActiveTunnelConnections(this INetworkInterfaceCatalog catalog)
        {
            return catalog.GetAllNetworkInterfaces().Any(i => i.IsUp() && i.IsTunnel());
        }

        internal static IEnumerable<UnicastIPAddressInformation> GetAllEnabledInterfaceIpAddresses(this INetworkInterfaceCatalog catalog)
        {
            return catalog.GetAllNetworkInterfaces(i => i.IsUp())
                          .SelectMany(i => i.GetIpAddresses());
        }

        internal static IEnumerable<NetworkInterface> GetAllNetworkInterfaces(this INetworkInterfaceCatalog catalog, System.Predicate<NetworkInterface> match)
        {
            // The Predicate is wrapped in a lambda because Where takes a Func; filtering is
            // deferred until the result is enumerated.
            return catalog.GetAllNetworkInterfaces().Where(i => match(i));
        }
    }
}
