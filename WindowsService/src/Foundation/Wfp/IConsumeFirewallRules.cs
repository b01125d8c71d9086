/*
 * Sockets are permitted and forbidden explicitly; adapter and process permits return IDisposable
 * handles, with adapters keyed by int.
 */
using System;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Wfp
{
    internal interface IConsumeFirewallRules
    {
        void PermitSocket(SocketInfo socketInfo);
        void ForbidSocket(SocketInfo socketInfo);
        IDisposable PermitNetworkAdapter(int networkAdapterIndex);
        IDisposable PermitProcess(string path);
    }
}
