/*
 * IFirewallModule variant of IConsumeFirewallRules: sockets are permitted and forbidden by
 * explicit calls, while adapter and process permits come back as IDisposable handles; adapters are
 * keyed by NetworkInterfaceIndex, not int.
 */
using System;
using WindowsService.Foundation.Common.Networking;
using WindowsService.Foundation.Firewall.Modules;

namespace WindowsService.Foundation.Vpn.Hydra
{
    internal interface IHydraConsumeFirewallRules : IFirewallModule
    {
        void PermitSocket(SocketInfo socketInfo);
        void ForbidSocket(SocketInfo socketInfo);
        IDisposable PermitNetworkAdapter(NetworkInterfaceIndex networkAdapterIndex);
        IDisposable PermitProcess(string path);
    }
}
