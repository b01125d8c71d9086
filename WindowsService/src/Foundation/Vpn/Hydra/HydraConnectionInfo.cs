/*
 * Takes a snapshot of a connected MelraDor host as an IVpnConnectionInfo. Adapter indexes come
 * from the NetworkDeviceInfo, and the session id and version are queried from the host. The server
 * endpoint is built from the first connected address. All values are read once in the constructor
 * and never refreshed.
 */
#region Using Directives

using System;
using System.Linq;
using System.Net;

using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.ExtProc.Hydra;

#endregion

namespace WindowsService.Foundation.Vpn.Hydra
{
    internal sealed class HydraConnectionInfo : IVpnConnectionInfo
    {
        private readonly MelraDor host;

        public HydraConnectionInfo(MelraDor host, NetworkDeviceInfo info)
        {
            this.host = host;
            this.PrimaryNetworkAdapterId = (NetworkInterfaceIndex)info.PrimaryAdapterIndex;
            // A missing virtual adapter index becomes NetworkInterfaceIndex.Unknown.
            this.VirtualNetworkAdapterId = (NetworkInterfaceIndex?)info.VirtualAdapterIndex ?? NetworkInterfaceIndex.Unknown;
            this.SessionId = host.QuerySessionId();
            this.VersionInfo = host.QueryVersionInfo();

            // Takes the first address across all connected domains; if its Address is null the
            // endpoint falls back to IPAddress.Any. Port 443 is always used.
            IPAddress? egressIp = host.QueryConnectionInfo().Connected
                .SelectMany(domainInfo => domainInfo.Addresses)
                .FirstOrDefault().Address ?? IPAddress.Any;

            this.ServerEndPoint = new IPEndPoint(egressIp, 443);
        }

        public Version VersionInfo { get; }

        public Guid SessionId { get; }

        public NetworkInterfaceIndex PrimaryNetworkAdapterId { get; }

        public NetworkInterfaceIndex VirtualNetworkAdapterId { get; }

        public IPEndPoint ServerEndPoint { get; }
    }
}
