/*
 * A plain settable record for one unicast IP address entry, holding its address, owning interface,
 * prefix and suffix origins, lifetimes, duplicate-address state, scope and creation time. It has
 * no constructor logic, so each property stays at its default until a caller assigns it.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace WindowsService.Foundation.Common.Networking
{
    // https://docs.microsoft.com/en-us/windows/win32/api/netioapi/ns-netioapi-mib_unicastipaddress_row
    internal sealed class UnicastIPAddressRow
    {
        internal IPAddress Address { get; set; }
        internal long InterfaceLuid { get; set; }
        /// <summary>
        /// Kept next to InterfaceLuid, so the entry carries both identifiers of its interface.
        /// </summary>
        internal NetworkInterfaceIndex InterfaceIndex { get; set; }
        internal PrefixOrigin PrefixOrigin { get; set; }
        internal SuffixOrigin SuffixOrigin { get; set; }
        internal TimeSpan ValidLifetime { get; set; }
        internal TimeSpan PreferredLifetime { get; set; }
        internal byte OnLinkPrefixLength { get; set; }
        internal bool SkipAsSource { get; set; }
        internal DuplicateAddressDetectionState DadState { get; set; }
        internal ScopeId ScopeId { get; set; }
        internal DateTimeOffset CreationTimeStamp { get; set; }
    }
}
