// Stands in for SimpleWifi.AccessPoint of the SimpleWifi package (not served): a Wi-Fi network seen
// by an interface.
namespace SimpleWifi
{
    public class AccessPoint
    {
        internal AccessPoint(string name, bool isConnected)
        {
            Name = name;
            IsConnected = isConnected;
        }

        /// <summary>
        /// The network's SSID.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether the interface is connected to this network.
        /// </summary>
        public bool IsConnected { get; }
    }
}
