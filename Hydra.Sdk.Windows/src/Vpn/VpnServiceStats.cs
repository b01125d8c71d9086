/*
 * Mutable holder for a connection flag and for received and sent byte counts.
 */
namespace Hydra.Sdk.Windows.Vpn
{
    internal class VpnServiceStats
    {
        public bool IsConnected { get; set; }
        public long BytesReceived { get; set; }
        public long BytesSent { get; set; }
    }
}
