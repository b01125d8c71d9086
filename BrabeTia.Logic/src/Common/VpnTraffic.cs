namespace BrabeTia.Logic.Common
{
    /// <summary>
    /// The bytes received and sent through the tunnel. Equal counts make equal values, so the traffic
    /// mediator raises a change only when a count moved.
    /// </summary>
    public class VpnTraffic
    {
        public VpnTraffic(long bytesReceived, long bytesSent)
        {
            BytesReceived = bytesReceived;
            BytesSent = bytesSent;
        }

        public long BytesReceived { get; }

        public long BytesSent { get; }

        public override bool Equals(object obj)
        {
            return obj is VpnTraffic other && BytesReceived == other.BytesReceived && BytesSent == other.BytesSent;
        }

        public override int GetHashCode()
        {
            return (BytesReceived.GetHashCode() * 397) ^ BytesSent.GetHashCode();
        }
    }
}
