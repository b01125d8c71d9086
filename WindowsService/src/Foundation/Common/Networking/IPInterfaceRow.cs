/*
 * Mutable record of one network interface's IP settings for a single address family. It covers
 * identifiers, router-advertisement and neighbor-discovery timings, host and forwarding flags,
 * metrics, MTU, offload settings and zone indices. Nothing is validated; values are stored as
 * assigned, apart from the ZoneIndices default set in the constructor.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace WindowsService.Foundation.Common.Networking
{
    internal sealed class IPInterfaceRow
    {
        internal IPInterfaceRow()
        {
            // The default is a shared static array of 16 zeros, so ZoneIndices is never null after
            // construction. Every row built here refers to the same instance until a new
            // collection is assigned.
            ZoneIndices = EmptyIndices;
        }

        internal AddressFamily Family { get; set; }

        internal long InterfaceLuid { get; set; }

        /// <summary>
        /// Unlike IPForwardRow, the interface index here is typed NetworkInterfaceIndex rather than
        /// int.
        /// </summary>
        internal NetworkInterfaceIndex InterfaceIndex { get; set; }

        internal int MaxReassemblySize { get; set; }

        internal long InterfaceIdentifier { get; set; }

        internal System.TimeSpan MinRouterAdvertisementInterval { get; set; }

        internal System.TimeSpan MaxRouterAdvertisementInterval { get; set; }

        internal bool AdvertisingEnabled { get; set; }

        internal bool ForwardingEnabled { get; set; }

        internal bool WeakHostSend { get; set; }

        internal bool WeakHostReceive { get; set; }

        internal bool UseAutomaticMetric { get; set; }

        internal bool UseNeighborUnreachabilityDetection { get; set; }

        internal bool ManagedAddressConfigurationSupported { get; set; }

        internal bool OtherStatefulConfigurationSupported { get; set; }

        internal bool AdvertiseDefaultRoute { get; set; }

        internal RouterDiscoveryBehavior RouterDiscoveryBehavior { get; set; }

        internal int DadTransmits { get; set; }

        internal System.TimeSpan BaseReachableTime { get; set; }

        internal System.TimeSpan RetransmitTime { get; set; }

        internal System.TimeSpan PathMtuDiscoveryTimeout { get; set; }

        internal LinkLocalAddressBehavior LinkLocalAddressBehavior { get; set; }

        internal System.TimeSpan LinkLocalAddressTimeout { get; set; }

        internal IReadOnlyCollection<int> ZoneIndices { get; set; }

        internal int SitePrefixLength { get; set; }

        internal int Metric { get; set; }

        internal int NLMtu { get; set; }

        internal bool Connected { get; set; }

        internal bool SupportsWakeUpPatterns { get; set; }

        internal bool SupportsNeighborDiscovery { get; set; }

        internal bool SupportsRouterDiscovery { get; set; }

        internal System.TimeSpan ReachableTime { get; set; }

        internal InterfaceOffloadRod TransmitOffload { get; set; }

        internal InterfaceOffloadRod ReceiveOffload { get; set; }

        internal bool DisableDefaultRoutes { get; set; }

        /// <summary>
        /// Being static readonly, this array is created once for the type and shared by all
        /// instances.
        /// </summary>
        private static readonly IReadOnlyCollection<int> EmptyIndices = new int[16];
    }
}
