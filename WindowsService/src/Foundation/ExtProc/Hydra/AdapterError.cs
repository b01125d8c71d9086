/*
 * Declares a static class of named HRESULT error codes for adapter failures. Each code is a static
 * readonly field built once from a fixed integer, so every reference to a name returns the same
 * value.
 */
using WindowsService.Foundation.Common.Interop;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Being static, the class cannot be instantiated and holds nothing but these fields. Readonly
    /// keeps each value from being reassigned once it has been initialized.
    /// </summary>
    static class AdapterError
    {
        /// <summary>
        /// The values run consecutively, rising by one per field from -1062273023 here, so each of
        /// the 17 codes is distinct.
        /// </summary>
        internal static readonly HRESULT PKTMGR_E_ALREADY_ASSIGNED = new HRESULT(-1062273023);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_NOT_FOUND = new HRESULT(-1062273022);

        internal static readonly HRESULT PKTMGR_E_FAILED_TO_OPEN_ADAPTER_HANDLE = new HRESULT(-1062273021);

        internal static readonly HRESULT PKTMGR_E_NO_DNS_SERVER_IP = new HRESULT(-1062273020);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_GEN_FAILURE = new HRESULT(-1062273019);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_INCORRECT_PATH = new HRESULT(-1062273018);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_VERSION_QUERY_FAILURE = new HRESULT(-1062273017);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_UNSUPPORTED_VERSION = new HRESULT(-1062273016);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_BUGGY_VERSION = new HRESULT(-1062273015);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_STATIC_CONFIGURE_FAILURE_SECOND_ATTEMPT = new HRESULT(-1062273014);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_SIMULATE_CONNECTION_FAILURE = new HRESULT(-1062273013);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_DHCP_DNS_IP_FAILURE = new HRESULT(-1062273012);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_DHCP_IP_CONFIG_FAILURE = new HRESULT(-1062273011);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_CONFIG_TUN_FAILURE = new HRESULT(-1062273010);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_DHCP_STATIC_SWITCH_FAILURE = new HRESULT(-1062273009);

        internal static readonly HRESULT PKTMGR_E_ADAPTER_RESTART_FAILURE = new HRESULT(-1062273008);

        /// <summary>
        /// This is the highest value in the sequence, -1062273007, one above the field before it.
        /// </summary>
        internal static readonly HRESULT PKTMGR_E_ADAPTER_STATIC_CONFIGURATION_ERROR = new HRESULT(-1062273007);
    }
}
