namespace BrabeTia.Logic.Helper
{
    public interface IWifiHelper
    {
        /// <summary>
        /// Whether a Wi-Fi interface is connected to an access point.
        /// </summary>
        bool WifiConnected { get; }

        /// <summary>
        /// Connected to an open Wi-Fi network (security disabled).
        /// </summary>
        bool PublicWifiConnected { get; }

        /// <summary>
        /// Connected to a secured Wi-Fi network.
        /// </summary>
        bool PrivateWifiConnected { get; }
    }
}
