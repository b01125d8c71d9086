/*
 * Turns firewall permit and forbid calls into events for subscribers. The socket calls each raise
 * a single event. Adapter and process permits raise their permitted event at once and return a
 * handle whose disposal raises the matching forbidden event with the same index or path. The
 * caller's handle lifetime therefore marks how long listeners see the permission.
 */
using System;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Networking;

namespace WindowsService.Foundation.Wfp
{
    internal sealed class FirewallRuleChangeObserver : IFirewallRuleChangeObserver,
        IConsumeFirewallRules
    {
        public event EventHandler<ValueEventArgs<SocketInfo>> SocketPermitted;
        public event EventHandler<ValueEventArgs<SocketInfo>> SocketForbidden;
        public event EventHandler<ValueEventArgs<int>> AdapterPermitted;
        public event EventHandler<ValueEventArgs<int>> AdapterForbidden;
        public event EventHandler<ValueEventArgs<string>> ProcessPermitted;
        public event EventHandler<ValueEventArgs<string>> ProcessForbidden;

        /// <summary>
        /// With no subscribers, the null-conditional call raises nothing, and a later subscriber
        /// does not receive earlier permits.
        /// </summary>
        public void PermitSocket(SocketInfo socketInfo)
        {
            this.SocketPermitted?.Invoke(this, new ValueEventArgs<SocketInfo>(socketInfo));
        }

        public void ForbidSocket(SocketInfo socketInfo)
        {
            this.SocketForbidden?.Invoke(this, new ValueEventArgs<SocketInfo>(socketInfo));
        }

        /// <summary>
        /// Disposing the returned handle is the only way AdapterForbidden is raised for this
        /// adapter. The lambda captures the index, so the forbid reports the same value that was
        /// permitted.
        /// </summary>
        public IDisposable PermitNetworkAdapter(int networkAdapterIndex)
        {
            this.AdapterPermitted?.Invoke(this, new ValueEventArgs<int>(networkAdapterIndex));

            return Disposable.Create(() =>
            {
                this.AdapterForbidden?.Invoke(this, new ValueEventArgs<int>(networkAdapterIndex));
            });
        }

        public IDisposable PermitProcess(string path)
        {
            this.ProcessPermitted?.Invoke(this, new ValueEventArgs<string>(path));

            return Disposable.Create(() =>
            {
                this.ProcessForbidden?.Invoke(this, new ValueEventArgs<string>(path));
            });
        }
    }
}
