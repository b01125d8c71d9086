namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// State of the VPN connection as the SDK reports it.
    /// </summary>
    public enum VpnConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }
}
