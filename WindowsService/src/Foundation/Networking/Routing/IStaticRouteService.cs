/*
 * Adds or deletes a route to a prefix via a gateway on an interface; both report success as bool,
 * and only adding takes a metric.
 */
using System.Net;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Networking.Routing
{
    internal interface IStaticRouteService
    {
        bool AddRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex, int metric);
        bool DeleteRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex);
    }
}
