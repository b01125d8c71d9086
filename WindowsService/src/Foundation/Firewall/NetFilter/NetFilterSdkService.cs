/*
 * Front for the native NetFilter API. It owns the TCP/UDP and IP event handlers, loads and unloads
 * the driver through the injected loader, and wraps each native call in NfInterop.NFCall. Rule
 * setters install rule sets, while the Post and Complete methods pass intercepted traffic and
 * connection requests back to the SDK. The handlers are given this instance and call back into it
 * to post data.
 */
using System;
using System.Diagnostics;
using WindowsService.Foundation.Firewall;
using WindowsService.Foundation.Firewall.Events;
using System.Text;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkService : INetFilterSdkService
    {
        private readonly INetFilterLoader loader;
        private readonly NetFilterSdkEventHandler eventHandler;
        private readonly NetFilterSdkIPEventHandler ipEventHandler;

        /// <summary>
        /// Guards binding-rule changes: the delete-then-add sequence in SetBindingRules and
        /// standalone deletes.
        /// </summary>
        private readonly object bindingRulesLocker = new object();

        public NetFilterSdkService(IFilteringThreadEventsInternal filteringEventsMediator,
                                   ITcpEventsInternal tcpEventsMediator,
                                   IUdpEventsInternal udpEventsMediator,
                                   IIPEventsInternal ipEventsMediator,
                                   INetFilterLoader loader)
        {
            this.loader = loader;
            // Handlers receive this instance so their finally blocks can post data through it.
            eventHandler = new NetFilterSdkEventHandler(this, filteringEventsMediator, tcpEventsMediator, udpEventsMediator);
            ipEventHandler = new NetFilterSdkIPEventHandler(this, ipEventsMediator);
        }

        public void Initialize()
        {
            // Loads only when the loader does not report loaded, so a repeat call does not load
            // again.
            if (!loader.IsLoaded)
            {
                loader.Load(eventHandler, ipEventHandler);
            }
        }

        public void Disable()
        {
            // Unloads only when the loader reports loaded.
            if (loader.IsLoaded)
            {
                loader.Unload();
            }
        }

        public void SetFilteringRules(NF_RULE_EX[] rules)
        {
            // The whole array goes to the driver in a single native call.
            NfInterop.NFCall(() => NFAPI.nf_setRulesEx(rules));
        }

        public void DeleteFilteringRules()
        {
            NF_STATUS DeleteRules() => NFAPI.nf_deleteRules();
            NfInterop.NFCall(DeleteRules);
        }

        public void SetBindingRules(NF_BINDING_RULE[] rules)
        {           

            string ToDottedString(byte[] array)
            {
                StringBuilder builder = new StringBuilder();
                if (array == null)
                    return string.Empty;
                foreach (var b in array)
                {
                    builder.Append(b);
                    builder.Append(".");
                }

                return builder.ToString().Trim('.');
            }

            // The lock serialises the delete and the adds against other calls, so a concurrent
            // clear or set cannot interleave with them.
            lock (bindingRulesLocker)
            {
                // DeleteBindingRules takes the same lock again; a C# lock is re-entrant on the
                // same thread, so this nested acquire does not block.
                DeleteBindingRules();

                foreach (var rule in rules)
                {
                    // Each rule's fields are traced before it is added, with addresses in dotted
                    // form and ports as stored in network byte order.
                    StringBuilder sb = new StringBuilder();

                    sb.Append($"filteringFlag: {rule.filteringFlag}");
                    sb.Append($"ip_family: {rule.ip_family}");
                    sb.Append($"localPort: {rule.localPort}");
                    sb.Append("processName: " + rule.processName);
                    sb.Append($"protocol: {rule.protocol}");
                    sb.Append($"processId: {rule.processId}");
                    sb.Append($"newLocalPort: {rule.newLocalPort}");

                    sb.Append("localIpAddress: " + ToDottedString(rule.localIpAddress));
                    sb.Append("localIpAddressMask: " + ToDottedString(rule.localIpAddressMask));
                    sb.Append("newLocalIpAddress: " + ToDottedString(rule.newLocalIpAddress));

                    Trace.WriteLine(sb.ToString());

                    // Rules are added one native call each, in input order.
                    NfInterop.NFCall(() => NFAPI.nf_addBindingRule(rule, 0));
                }
            }
        }

        public void DeleteBindingRules()
        {
            NF_STATUS DeleteRules() => NFAPI.nf_deleteBindingRules();
            // Same lock as SetBindingRules, so a delete from Clear cannot land between another
            // call's delete and its adds.
            lock (bindingRulesLocker)
            {
                NfInterop.NFCall(DeleteRules);
            }
        }

        public void CompleteTcpConnectRequest(ulong id, NF_TCP_CONN_INFO connectionInfo)
        {
            NfInterop.NFCall(() => NFAPI.nf_completeTCPConnectRequest(id, ref connectionInfo));
        }

        public void CompleteUdpConnectRequest(ulong id, NF_UDP_CONN_REQUEST connectionInfo)
        {
            NfInterop.NFCall(() => NFAPI.nf_completeUDPConnectRequest(id, ref connectionInfo));
        }

        /// <summary>
        /// The Post methods hand an intercepted buffer back to the SDK; the event handlers call
        /// them for data whose PacketAction is Post.
        /// </summary>
        public void TcpPostReceive(ulong id, IntPtr buffer, int length)
        {
            NfInterop.NFCall(() => NFAPI.nf_tcpPostReceive(id, buffer, length));
        }

        public void TcpPostSend(ulong id, IntPtr buffer, int length)
        {
            NfInterop.NFCall(() => NFAPI.nf_tcpPostSend(id, buffer, length));
        }

        public void UdpPostReceive(ulong id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options)
        {
            NfInterop.NFCall(() => NFAPI.nf_udpPostReceive(id, remoteAddress, buffer, length, options));
        }

        public void UdpPostSend(ulong id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options)
        {
            NfInterop.NFCall(() => NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options));
        }

        public void IPPostReceive(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options)
        {
            NfInterop.NFCall(() => NFAPI.nf_ipPostReceive(buffer, length, ref options));
        }

        public void IPPostSend(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options)
        {
            NfInterop.NFCall(() => NFAPI.nf_ipPostSend(buffer, length, ref options));
        }
    }
}
