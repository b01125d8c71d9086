/*
 * Phases of a VPN connection; Disconnected is zero, so it is the default value.
 */
namespace BrabeTia.Logic.Vpn.VpnState
{
    public enum VpnConnectionState
    {
        Disconnected,
        Disconnecting,
        Connecting,
        Connected
    }
}
