/*
 * Route protocols numbered from Other at 1 through Dhcp at 19, then three values far above.
 */
namespace WindowsService.Foundation.Common.Networking
{
    internal enum RouteProtocol
    {
        Other = 1,
        Local,
        NetMgmt,
        Icmp,
        Egp,
        Ggp,
        Hello,
        Rip,
        IsIs,
        EsIs,
        Cisco,
        Bbn,
        Ospf,
        Bgp,
        Idpr,
        Eigrp,
        Dvmrp,
        Rpl,
        Dhcp,
        NtAutoStatic = 10002,
        NtStatic = 10006,
        /// <summary>
        /// Implicitly 10007, one after NtStatic.
        /// </summary>
        NtStaticNonDod
    }
}
