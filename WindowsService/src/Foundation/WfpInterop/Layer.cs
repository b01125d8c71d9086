/*
 * Numbers the filtering layers with explicit integers: zero for none, IPv4 layers from 1 to 34,
 * their IPv6 counterparts from 35 to 68, and one more layer at 69. Every member has an explicit
 * value, so reordering the declarations changes no number. Editing a number changes which layer
 * any stored or passed value refers to.
 */
namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// The enum is backed by int, so a value outside 0 to 69 can still be cast to Layer, and code
    /// reading one should not assume it names a member.
    /// </summary>
    enum Layer
    {
        /// <summary>
        /// Zero is the enum's default, so an unset Layer field or default(Layer) reads as None
        /// rather than a real layer.
        /// </summary>
        None = 0,
        /// <summary>
        /// Up to AleFlowEstablishedV4Discard the layers come in pairs: an odd value for the layer
        /// and the next even value for its discard variant, for example InboundIpPacketV4 at 1 and
        /// InboundIpPacketV4Discard at 2.
        /// </summary>
        InboundIpPacketV4 = 1,                     //FWPS_LAYER_INBOUND_IPPACKET_V4
        InboundIpPacketV4Discard = 2,              //FWPS_LAYER_INBOUND_IPPACKET_V4_DISCARD
        OutboundIpPacketV4 = 3,                    //FWPS_LAYER_OUTBOUND_IPPACKET_V4
        OutboundIpPacketV4Discard = 4,             //FWPS_LAYER_OUTBOUND_IPPACKET_V4_DISCARD
        IpForwardV4 = 5,                           //FWPS_LAYER_IPFORWARD_V4
        IpForwardV4Discard = 6,                    //FWPS_LAYER_IPFORWARD_V4_DISCARD
        InboundTransportV4 = 7,                    //FWPS_LAYER_INBOUND_TRANSPORT_V4
        InboundTransportV4Discard = 8,             //FWPS_LAYER_INBOUND_TRANSPORT_V4_DISCARD
        OutboundTransportV4 = 9,                   //FWPS_LAYER_OUTBOUND_TRANSPORT_V4
        OutboundTransportV4Discard = 10,           //FWPS_LAYER_OUTBOUND_TRANSPORT_V4_DISCARD 
        StreamV4 = 11,                             //FWPS_LAYER_STREAM_V4
        StreamV4Discard = 12,                      //FWPS_LAYER_STREAM_V4_DISCARD
        DatagramDataV4 = 13,                       //FWPS_LAYER_DATAGRAM_DATA_V4
        DatagramDataV4Discard = 14,                //FWPS_LAYER_DATAGRAM_DATA_V4_DISCARD
        InboundIcmpErrorV4 = 15,                   //FWPS_LAYER_INBOUND_ICMP_ERROR_V4
        InboundIcmpErrorV4Discard = 16,            //FWPS_LAYER_INBOUND_ICMP_ERROR_V4_DISCARD
        OutboundIcmpErrorV4 = 17,                  //FWPS_LAYER_OUTBOUND_ICMP_ERROR_V4
        OutboundIcmpErrorV4Discard = 18,           //FWPS_LAYER_OUTBOUND_ICMP_ERROR_V4_DISCARD
        AleResourceAssignmentV4 = 19,              //FWPS_LAYER_ALE_RESOURCE_ASSIGNMENT_V4
        AleResourceAssignmentV4Discard = 20,       //FWPS_LAYER_ALE_RESOURCE_ASSIGNMENT_V4_DISCARD
        AleAuthListenV4 = 21,                      //FWPS_LAYER_ALE_AUTH_LISTEN_V4
        AleAuthListenV4Discard = 22,               //FWPS_LAYER_ALE_AUTH_LISTEN_V4_DISCARD 
        AleAuthRecvAcceptV4 = 23,                  //FWPS_LAYER_ALE_AUTH_RECV_ACCEPT_V4 
        AleAuthRecvAcceptV4Discard = 24,           //FWPS_LAYER_ALE_AUTH_RECV_ACCEPT_V4_DISCARD
        AleAuthConnectV4 = 25,                     //FWPS_LAYER_ALE_AUTH_CONNECT_V4
        AleAuthConnectV4Discard = 26,              //FWPS_LAYER_ALE_AUTH_CONNECT_V4_DISCARD
        AleFlowEstablishedV4 = 27,                 //FWPS_LAYER_ALE_FLOW_ESTABLISHED_V4
        AleFlowEstablishedV4Discard = 28,          //FWPS_LAYER_ALE_FLOW_ESTABLISHED_V4_DISCARD
        /// <summary>
        /// From here on the IPv4 layers have no discard variant, so the values run one per layer
        /// from 29 to 34.
        /// </summary>
        NameResolutionCacheV4 = 29,                //FWPS_LAYER_NAME_RESOLUTION_CACHE_V4
        AleResourceReleaseV4 = 30,                 //FWPS_LAYER_ALE_RESOURCE_RELEASE_V4
        AleEndpointClosureV4 = 31,                 //FWPS_LAYER_ALE_ENDPOINT_CLOSURE_V4
        AleConnectRedirectV4 = 32,                 //FWPS_LAYER_ALE_CONNECT_REDIRECT_V4
        AleBindRedirectV4 = 33,                    //FWPS_LAYER_ALE_BIND_REDIRECT_V4 
        /// <summary>
        /// 34 is both the last IPv4 value and the offset between each IPv4 member and its IPv6
        /// counterpart.
        /// </summary>
        StreamPacketV4 = 34,                       //FWPS_LAYER_STREAM_PACKET_V4
        /// <summary>
        /// Each IPv6 layer is 34 above its IPv4 counterpart: InboundIpPacketV4 is 1 and this is 35,
        /// and AleAuthConnectV4 is 25 while AleAuthConnectV6 is 59. Because 34 is even, the
        /// odd-layer and even-discard pairing carries over.
        /// </summary>
        InboundIpPacketV6 = 35,                    //FWPS_LAYER_INBOUND_IPPACKET_V6
        InboundIpPacketV6Discard = 36,             //FWPS_LAYER_INBOUND_IPPACKET_V6_DISCARD
        OutboundIpPacketV6 = 37,                   //FWPS_LAYER_OUTBOUND_IPPACKET_V6
        OutboundIpPacketV6Discard = 38,            //FWPS_LAYER_OUTBOUND_IPPACKET_V6_DISCARD
        IpForwardV6 = 39,                          //FWPS_LAYER_IPFORWARD_V6
        IpForwardV6Discard = 40,                   //FWPS_LAYER_IPFORWARD_V6_DISCARD
        InboundTransportV6 = 41,                   //FWPS_LAYER_INBOUND_TRANSPORT_V6
        InboundTransportV6Discard = 42,            //FWPS_LAYER_INBOUND_TRANSPORT_V6_DISCARD
        OutboundTransportV6 = 43,                  //FWPS_LAYER_OUTBOUND_TRANSPORT_V6
        OutboundTransportV6Discard = 44,           //FWPS_LAYER_OUTBOUND_TRANSPORT_V6_DISCARD
        StreamV6 = 45,                             //FWPS_LAYER_STREAM_V6
        StreamV6Discard = 46,                      //FWPS_LAYER_STREAM_V6_DISCARD
        DatagramDataV6 = 47,                       //FWPS_LAYER_DATAGRAM_DATA_V6
        DatagramDataV6Discard = 48,                //FWPS_LAYER_DATAGRAM_DATA_V6_DISCARD
        InboundIcmpErrorV6 = 49,                   //FWPS_LAYER_INBOUND_ICMP_ERROR_V6
        InboundIcmpErrorV6Discard = 50,            //FWPS_LAYER_INBOUND_ICMP_ERROR_V6_DISCARD
        OutboundIcmpErrorV6 = 51,                  //FWPS_LAYER_OUTBOUND_ICMP_ERROR_V6
        OutboundIcmpErrorV6Discard = 52,           //FWPS_LAYER_OUTBOUND_ICMP_ERROR_V6_DISCARD
        AleResourceAssignmentV6 = 53,              //FWPS_LAYER_ALE_RESOURCE_ASSIGNMENT_V6
        AleResourceAssignmentV6Discard = 54,       //FWPS_LAYER_ALE_RESOURCE_ASSIGNMENT_V6_DISCARD
        AleAuthListenV6 = 55,                      //FWPS_LAYER_ALE_AUTH_LISTEN_V6
        AleAuthListenV6Discard = 56,               //FWPS_LAYER_ALE_AUTH_LISTEN_V6_DISCARD
        AleAuthRecvAcceptV6 = 57,                  //FWPS_LAYER_ALE_AUTH_RECV_ACCEPT_V6
        AleAuthRecvAcceptV6Discard = 58,           //FWPS_LAYER_ALE_AUTH_RECV_ACCEPT_V6_DISCARD
        AleAuthConnectV6 = 59,                     //FWPS_LAYER_ALE_AUTH_CONNECT_V6
        AleAuthConnectV6Discard = 60,              //FWPS_LAYER_ALE_AUTH_CONNECT_V6_DISCARD
        AleFlowEstablishedV6 = 61,                 //FWPS_LAYER_ALE_FLOW_ESTABLISHED_V6
        AleFlowEstablishedV6Discard = 62,          //FWPS_LAYER_ALE_FLOW_ESTABLISHED_V6_DISCARD
        /// <summary>
        /// As with its IPv4 counterpart, this layer and the IPv6 layers after it have no discard
        /// variant.
        /// </summary>
        NameResolutionCacheV6 = 63,                //FWPS_LAYER_NAME_RESOLUTION_CACHE_V6
        AleResourceReleaseV6 = 64,                 //FWPS_LAYER_ALE_RESOURCE_RELEASE_V6
        AleEndpointClosureV6 = 65,                 //FWPS_LAYER_ALE_ENDPOINT_CLOSURE_V6  
        AleConnectRedirectV6 = 66,                 //FWPS_LAYER_ALE_CONNECT_REDIRECT_V6
        AleBindRedirectV6 = 67,                    //FWPS_LAYER_ALE_BIND_REDIRECT_V6
        StreamPacketV6 = 68,                       //FWPS_LAYER_STREAM_PACKET_V6 
        /// <summary>
        /// This is the only layer without an IPv4 or IPv6 suffix. It follows the IPv6 block
        /// directly, so it has no counterpart and falls outside the v6 = v4 + 34 pattern.
        /// </summary>
        KmAuthorization = 69                       //FWPS_LAYER_KM_AUTHORIZATION 
    }
}
