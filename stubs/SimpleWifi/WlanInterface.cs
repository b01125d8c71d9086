// Stands in for SimpleWifi.Win32.WlanInterface of the SimpleWifi package (not served): a Wi-Fi
// interface and the network it is connected to.
namespace SimpleWifi.Win32
{
    public class WlanInterface
    {
        internal WlanInterface(WlanConnectionAttributes currentConnection)
        {
            CurrentConnection = currentConnection;
        }

        public WlanConnectionAttributes CurrentConnection { get; }
    }

    /// <summary>
    /// The attributes of an interface's current connection.
    /// </summary>
    public struct WlanConnectionAttributes
    {
        public WlanSecurityAttributes wlanSecurityAttributes;
    }

    public struct WlanSecurityAttributes
    {
        /// <summary>
        /// False for an open network.
        /// </summary>
        public bool securityEnabled;
    }
}
