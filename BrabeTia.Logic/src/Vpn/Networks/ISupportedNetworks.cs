/*
 * Holds on/off flags for public Wi-Fi, private Wi-Fi and other networks.
 */
namespace BrabeTia.Logic.Vpn.Networks
{
    public interface ISupportedNetworks
    {
        bool PublicWifi { get; set; }

        bool PrivateWifi { get; set; }

        bool OtherNetworks { get; set; }
    }
}
