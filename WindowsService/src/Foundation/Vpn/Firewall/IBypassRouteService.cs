/*
 * Adds or deletes one bypass route per destination address, reporting success.
 */
using System.Net;

namespace WindowsService.Foundation.Vpn.Firewall
{
    internal interface IBypassRouteService
    {
        bool AddBypassRoute(IPAddress destination);

        bool DeleteBypassRoute(IPAddress destination);
    }
}
