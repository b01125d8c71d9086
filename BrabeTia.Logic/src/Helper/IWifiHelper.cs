namespace BrabeTia.Logic.Helper
{
    public interface IWifiHelper
    {
        /// <summary>
        /// Connected to an open Wi-Fi network (security disabled).
        /// </summary>
        bool PublicWifiConnected { get; }
    }
}
