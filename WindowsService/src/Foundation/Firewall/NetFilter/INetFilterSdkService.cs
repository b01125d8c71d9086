/*
 * Managed face of the NetFilter driver calls, with Initialize and Disable around them. Rules are
 * set and deleted as whole arrays of the packed NF_RULE_EX and NF_BINDING_RULE structs. Connect
 * requests are completed by endpoint id, TCP and UDP data is posted by id with raw buffer
 * pointers, and IP packets are posted with their NF_IP_PACKET_OPTIONS.
 */
using System;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal interface INetFilterSdkService
    {
        void SetFilteringRules(NF_RULE_EX[] rules);
        void DeleteFilteringRules();

        void SetBindingRules(NF_BINDING_RULE[] rules);
        void DeleteBindingRules();

        void CompleteTcpConnectRequest(UInt64 id, NF_TCP_CONN_INFO connectionInfo);
        void CompleteUdpConnectRequest(UInt64 id, NF_UDP_CONN_REQUEST connectionInfo);

        void TcpPostReceive(UInt64 id, IntPtr buffer, int length);
        void TcpPostSend(UInt64 id, IntPtr buffer, int length);

        void UdpPostReceive(UInt64 id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options);
        void UdpPostSend(UInt64 id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options);

        void IPPostReceive(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options);
        void IPPostSend(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options);

        void Initialize();
        void Disable();
    }
}
