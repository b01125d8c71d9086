/*
 * Data of one VPN connection: version, session id, primary and virtual adapter indexes, and the
 * server endpoint.
 */
using System;
using System.Net;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Vpn
{
    internal interface IVpnConnectionInfo
    {
        Version VersionInfo { get; }

        Guid SessionId { get; }

        NetworkInterfaceIndex PrimaryNetworkAdapterId { get; }

        NetworkInterfaceIndex VirtualNetworkAdapterId { get; }

        IPEndPoint ServerEndPoint { get; }
    }
}
