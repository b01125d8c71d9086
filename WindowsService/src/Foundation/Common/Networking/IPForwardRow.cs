/*
 * Mutable record of one routing-table entry. It holds the interface it uses, by both LUID and
 * index, plus the destination prefix and next hop, lifetimes and age as TimeSpan values, metric,
 * protocol, origin and several flags. Nothing is validated; values are stored as assigned.
 */
using System;
using System.Net;

namespace WindowsService.Foundation.Common.Networking
{
    internal sealed class IPForwardRow
    {
        internal long InterfaceLuid { get; set; }

        internal int InterfaceIndex { get; set; }

        internal IPNetworkPrefix DestinationPrefix { get; set; }

        internal IPAddress NextHop { get; set; }

        internal byte SitePrefixLength { get; set; }

        internal TimeSpan ValidLifetime { get; set; }

        internal TimeSpan PreferredLifetime { get; set; }

        internal int Metric { get; set; }

        internal RouteProtocol Protocol { get; set; }

        internal bool Loopback { get; set; }

        internal bool AutoConfigured { get; set; }

        internal bool Published { get; set; }

        internal bool Immortal { get; set; }

        internal TimeSpan Age { get; set; }

        internal RouteOrigin Origin { get; set; }
    }
}
