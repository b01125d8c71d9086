/*
 * Adds and deletes static routes by calling RoutingTable and turning its
 * NetworkInformationException into a false result.
 */
using System.Net;
using System.Net.NetworkInformation;

using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Networking.Routing
{
    /// <summary>
    /// Provides the implementation for static routes by using the routing and remote access API.
    /// </summary>
    internal sealed class StaticRouteService : IStaticRouteService
    {
        public bool AddRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex, int metric)
        {
            try
            {
                // Arguments reach RoutingTable unchanged; true means only that no
                // NetworkInformationException was raised, and other exception types still reach
                // the caller.
                RoutingTable.AddRoute(destinationNetwork, gateway, interfaceIndex, metric);
                return true;
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }

        public bool DeleteRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex)
        {
            try
            {
                // Deletion is identified by destination, gateway and interface with no metric; a
                // NetworkInformationException here returns false.
                RoutingTable.DeleteRoute(destinationNetwork, gateway, interfaceIndex);
                return true;
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
