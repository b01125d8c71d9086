// Stands in for SimpleWifi.Win32.WlanClient of the SimpleWifi package (not served), the client of
// wlanapi.dll. This machine has no Wi-Fi, so it has no Wi-Fi interfaces.
namespace SimpleWifi.Win32
{
    public class WlanClient
    {
        public WlanInterface[] Interfaces { get; } = new WlanInterface[0];
    }
}
