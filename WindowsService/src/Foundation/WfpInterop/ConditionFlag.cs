/*
 * Single-bit values that can be OR-ed together to describe conditions on a packet or connection,
 * such as loopback or fragmentation.
 */
using System;

namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Because of [Flags], a combined value such as Loopback | Fragment (1 + 32 = 33) prints as
    /// both names, and each member is a distinct power of two, so combinations never collide.
    /// </summary>
    [Flags]
    enum ConditionFlag
    {
        Loopback = (1 << 0),            //FWP_CONDITION_FLAG_IS_LOOPBACK          
        IpSecSecured = (1 << 1),        //FWP_CONDITION_FLAG_IS_IPSEC_SECURED     
        Reauthorize = (1 << 2),         //FWP_CONDITION_FLAG_IS_REAUTHORIZE       
        WildcardBind = (1 << 3),        //FWP_CONDITION_FLAG_IS_WILDCARD_BIND     
        RawEndpoint = (1 << 4),         //FWP_CONDITION_FLAG_IS_RAW_ENDPOINT      
        Fragment = (1 << 5),            //FWP_CONDITION_FLAG_IS_FRAGMENT          
        FragmentGroup = (1 << 6),       //FWP_CONDITION_FLAG_IS_FRAGMENT_GROUP    
        IpSecNattReclassify = (1 << 7), //FWP_CONDITION_FLAG_IS_IPSEC_NATT_RECLASSIFY
        RequiresAleClassify = (1 << 8), //FWP_CONDITION_FLAG_REQUIRES_ALE_CLASSIFY
        ImplicitBind = (1 << 9),        //FWP_CONDITION_FLAG_IS_IMPLICIT_BIND     
        Reassembled = (1 << 10),        //FWP_CONDITION_FLAG_IS_REASSEMBLED       
        /// <summary>
        /// Bits 11 to 13 have no member, so the values jump from 1 &lt;&lt; 10 (1024) to 1 &lt;&lt;
        /// 14 (16384).
        /// </summary>
        NameAppSpecified = (1 << 14),   //FWP_CONDITION_FLAG_IS_NAME_APP_SPECIFIED
        Promiscuous = (1 << 15),        //FWP_CONDITION_FLAG_IS_PROMISCUOUS       
        AuthFw = (1 << 16),             //FWP_CONDITION_FLAG_IS_AUTH_FW           
        Reclassify = (1 << 17),         //FWP_CONDITION_FLAG_IS_RECLASSIFY
        OutboundPassThru = (1 << 18),   //FWP_CONDITION_FLAG_IS_OUTBOUND_PASS_THRU
        InboundPassThru = (1 << 19),    //FWP_CONDITION_FLAG_IS_INBOUND_PASS_THRU 
        ConnectionRedirected = (1 << 20) //FWP_CONDITION_FLAG_IS_CONNECTION_REDIRECTED
    };
}
