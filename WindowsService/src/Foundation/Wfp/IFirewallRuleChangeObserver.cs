/*
 * Events for each permit and forbid of sockets, adapters and processes, carrying SocketInfo, an
 * int adapter index or a string; the int matches IConsumeFirewallRules.PermitNetworkAdapter, and
 * PermitProcess there takes a path string.
 */
using System;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Wfp
{
    internal interface IFirewallRuleChangeObserver
    {
        event EventHandler<ValueEventArgs<SocketInfo>> SocketPermitted;
        event EventHandler<ValueEventArgs<SocketInfo>> SocketForbidden;

        event EventHandler<ValueEventArgs<int>> AdapterPermitted;
        event EventHandler<ValueEventArgs<int>> AdapterForbidden;

        event EventHandler<ValueEventArgs<string>> ProcessPermitted;
        event EventHandler<ValueEventArgs<string>> ProcessForbidden;
    }
}
