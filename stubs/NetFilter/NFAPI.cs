// Stands in for NFAPI, the NetFilter SDK's managed wrapper of nfapi.dll (the user-mode API of the
// NetFilter network filtering driver). This machine has no such driver: this class plays its part
// by keeping what the service hands it: the driver name given at start, the filtering rule table
// (nf_setRulesEx / nf_deleteRules) and the binding rule table (nf_addBindingRule /
// nf_deleteBindingRules). No traffic passes through it, so it never calls the callbacks it is
// given. So that a run can read the tables from outside the process, every change of the driver
// name or the tables is written to the file netfilter-driver.json in the service's working
// directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    internal static class NFAPI
    {
        private static readonly object locker = new object();
        private static readonly List<NF_RULE_EX> rules = new List<NF_RULE_EX>();
        private static readonly List<NF_BINDING_RULE> bindingRules = new List<NF_BINDING_RULE>();

        private const string TablesFile = "netfilter-driver.json";

        /// <summary>
        /// Name of the driver the API was started with; null while it is not started.
        /// </summary>
        private static string DriverName { get; set; }

        internal static void nf_setOptions(uint nThreads, uint flags)
        {
        }

        /// <summary>
        /// Opens the named driver; without a name there is no driver to open.
        /// </summary>
        internal static NF_STATUS nf_init(string driverName, ref NF_EventHandlerInternal pHandler)
        {
            if (string.IsNullOrEmpty(driverName))
            {
                return NF_STATUS.NF_STATUS_FAIL;
            }

            lock (locker)
            {
                DriverName = driverName;
                Publish();
            }

            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        internal static void nf_setIPEventHandler(ref NF_IPEventHandlerInternal pHandler)
        {
        }

        /// <summary>
        /// Detaches from the driver, which then drops the rules of this client.
        /// </summary>
        internal static void nf_free()
        {
            lock (locker)
            {
                DriverName = null;
                rules.Clear();
                bindingRules.Clear();
                Publish();
            }
        }

        /// <summary>
        /// Replaces the whole filtering rule table.
        /// </summary>
        internal static NF_STATUS nf_setRulesEx(NF_RULE_EX[] newRules)
        {
            lock (locker)
            {
                if (DriverName == null)
                {
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                }

                rules.Clear();
                rules.AddRange(newRules);
                Publish();
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        internal static NF_STATUS nf_deleteRules()
        {
            lock (locker)
            {
                if (DriverName == null)
                {
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                }

                rules.Clear();
                Publish();
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        /// <summary>
        /// Adds one binding rule at the head of the table when toHead is not zero, else at its
        /// tail.
        /// </summary>
        internal static NF_STATUS nf_addBindingRule(NF_BINDING_RULE rule, int toHead)
        {
            lock (locker)
            {
                if (DriverName == null)
                {
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                }

                bindingRules.Insert(toHead != 0 ? 0 : bindingRules.Count, rule);
                Publish();
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        internal static NF_STATUS nf_deleteBindingRules()
        {
            lock (locker)
            {
                if (DriverName == null)
                {
                    return NF_STATUS.NF_STATUS_NOT_INITIALIZED;
                }

                bindingRules.Clear();
                Publish();
                return NF_STATUS.NF_STATUS_SUCCESS;
            }
        }

        internal static NF_STATUS nf_completeTCPConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo) => Status();

        internal static NF_STATUS nf_completeUDPConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnInfo) => Status();

        internal static NF_STATUS nf_tcpPostReceive(ulong id, IntPtr buf, int len) => Status();

        internal static NF_STATUS nf_tcpPostSend(ulong id, IntPtr buf, int len) => Status();

        internal static NF_STATUS nf_udpPostReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options) => Status();

        internal static NF_STATUS nf_udpPostSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options) => Status();

        internal static NF_STATUS nf_ipPostReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS options) => Status();

        internal static NF_STATUS nf_ipPostSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS options) => Status();

        /// <summary>
        /// Called under the lock, after each change.
        /// </summary>
        private static void Publish()
        {
            var tables = new
            {
                driverName = DriverName,
                rules = rules.Select(r => new
                {
                    r.protocol, r.processId, r.direction, r.localPort, r.remotePort, r.ip_family, r.localIpAddress,
                    r.localIpAddressMask, r.remoteIpAddress, r.remoteIpAddressMask, r.filteringFlag, r.processName
                }),
                bindingRules = bindingRules.Select(r => new
                {
                    r.protocol, r.processId, r.processName, r.localPort, r.ip_family, r.localIpAddress,
                    r.localIpAddressMask, r.newLocalIpAddress, r.newLocalPort, r.filteringFlag
                })
            };
            File.WriteAllText(TablesFile, JsonConvert.SerializeObject(tables, Formatting.Indented));
        }

        /// <summary>
        /// Data handed back to a started driver is passed on; there is no network behind it here.
        /// </summary>
        private static NF_STATUS Status() =>
            DriverName == null ? NF_STATUS.NF_STATUS_NOT_INITIALIZED : NF_STATUS.NF_STATUS_SUCCESS;
    }
}
