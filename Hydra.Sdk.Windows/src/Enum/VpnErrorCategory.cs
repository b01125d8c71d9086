/*
 * Lists broad categories for classifying VPN errors.
 */
namespace Hydra.Sdk.Windows.Enum
{
    public enum VpnErrorCategory
    {
        Generic,
        TransportError,
        NetworkError,
    }
}
