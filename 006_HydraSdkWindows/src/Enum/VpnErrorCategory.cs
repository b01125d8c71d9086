namespace Hydra.Sdk.Vpn2.Service.ErrorHandling
{
    /// <summary>
    /// Broad classification of VPN failures for error reporting.
    /// </summary>
    public enum VpnErrorCategory
    {
        Generic,
        TransportError,
        NetworkError,
    }
}
