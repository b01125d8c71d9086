/*
 * Adds and deletes routes to single destination addresses through the primary adapter, using that
 * adapter's interface metric and the default gateway for the address's family. BypassAdapterInfo
 * caches a metric and gateway per family plus the interface index, refreshing them whenever
 * INetworkAdapterInfoService raises InfoChanged; the cache starts empty, so until the first such
 * event every add and delete returns false. Dispose unsubscribes from that event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Networking.Routing;
using WindowsService.Foundation.Networking.Vpn;

namespace WindowsService.Foundation.Vpn.Firewall
{
    internal sealed class BypassRouteService : IBypassRouteService
    {
        private readonly IStaticRouteService staticRouteService;
        private readonly BypassAdapterInfo bypassAdapterInfo;

        public BypassRouteService(IStaticRouteService staticRouteService, INetworkAdapterInfoService networkAdapterInfoService)
        {
            this.staticRouteService = staticRouteService;
            bypassAdapterInfo = new BypassAdapterInfo(networkAdapterInfoService);
        }

        public bool AddBypassRoute(IPAddress destination)
        {
            // A family missing from the cache, either not handled or failed in Update, makes the
            // call return false without touching the route table.
            if (bypassAdapterInfo.TryGetInfo(destination.AddressFamily, out (int metric, IPAddress gateway) info))
            {
                IPNetworkPrefix destinationPrefix = IPNetworkPrefix.CreateDirect(destination);
                return staticRouteService.AddRoute(destinationPrefix, info.gateway, bypassAdapterInfo.Index, info.metric);
            }
            else
            {
                return false;
            }
        }

        public bool DeleteBypassRoute(IPAddress destination)
        {
            if (bypassAdapterInfo.TryGetInfo(destination.AddressFamily, out (int metric, IPAddress gateway) info))
            {
                IPNetworkPrefix destinationPrefix = IPNetworkPrefix.CreateDirect(destination);
                // The gateway and index passed are those cached now, not those in effect when the
                // route was added, so a change of primary adapter between the two calls changes
                // what is asked to be deleted.
                return staticRouteService.DeleteRoute(destinationPrefix, info.gateway, bypassAdapterInfo.Index);
            }
            else
            {
                return false;
            }
        }

        public void Dispose()
        {
            bypassAdapterInfo.Dispose();
        }

        private sealed class BypassAdapterInfo : IDisposable
        {
            private readonly INetworkAdapterInfoService networkAdapterInfoService;
            /// <summary>
            /// Keyed by IPv4 and, when the OS supports it, IPv6; cacheLock guards it because Update
            /// runs from event handlers while route calls read through TryGetInfo.
            /// </summary>
            private readonly Dictionary<AddressFamily, (int metric, IPAddress gateway)> infoCache;
            private readonly object cacheLock;

            public BypassAdapterInfo(INetworkAdapterInfoService networkAdapterInfoService)
            {
                this.networkAdapterInfoService = networkAdapterInfoService;
                infoCache = new Dictionary<AddressFamily, (int metric, IPAddress gateway)>();
                cacheLock = new object();
                this.networkAdapterInfoService.InfoChanged += HandleNetworkAdapterInfoChanged;
            }

            /// <summary>
            /// Refreshed at the end of each Update, so it holds the default value until the first
            /// InfoChanged event.
            /// </summary>
            public NetworkInterfaceIndex Index { get; private set; }

            public bool TryGetInfo(AddressFamily addressFamily, out (int metric, IPAddress gateway) info)
            {
                lock (cacheLock)
                {
                    return infoCache.TryGetValue(addressFamily, out info);
                }
            }

            public void Dispose()
            {
                networkAdapterInfoService.InfoChanged -= HandleNetworkAdapterInfoChanged;
            }

            private void HandleNetworkAdapterInfoChanged(object sender, EventArgs e)
            {
                Update();
            }

            private void Update()
            {
                lock (cacheLock)
                {
                    foreach (AddressFamily addressFamily in GetHandledAddressFamilies())
                    {
                        try
                        {
                            // If either lookup throws NetworkInformationException, the family's
                            // previous entry is removed rather than kept.
                            int metric = RoutingTable.GetInterfaceInfo(networkAdapterInfoService.PrimaryAdapterInterfaceIndex, addressFamily).Metric;
                            IPAddress gateway = RoutingTable.GetDefaultGatewayAddress(addressFamily);
                            infoCache[addressFamily] = (metric, gateway);
                        }
                        catch (NetworkInformationException)
                        {
                            infoCache.Remove(addressFamily);
                        }
                    }
                }

                Index = networkAdapterInfoService.PrimaryAdapterInterfaceIndex;
            }

            /// <summary>
            /// IPv4 is always returned; IPv6 only when Socket.OSSupportsIPv6 is true.
            /// </summary>
            internal static IEnumerable<AddressFamily> GetHandledAddressFamilies()
            {
                yield return AddressFamily.InterNetwork;
                if (Socket.OSSupportsIPv6)
                {
                    yield return AddressFamily.InterNetworkV6;
                }
            }
        }
    }
}
