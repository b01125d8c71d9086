using System.Net;
using System.Net.Sockets;

namespace WindowsService.Foundation.Common.Networking
{
    /// <summary>
    /// The endpoints and protocol of one socket. AnyEndPoint (0.0.0.0:0) stands for an end that is
    /// not known.
    /// </summary>
    internal sealed class SocketInfo
    {
        internal static readonly IPEndPoint AnyEndPoint = new IPEndPoint(IPAddress.Any, 0);

        internal SocketInfo(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, ProtocolType protocol)
        {
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
            Protocol = protocol;
        }

        internal IPEndPoint LocalEndPoint { get; }

        internal IPEndPoint RemoteEndPoint { get; }

        internal ProtocolType Protocol { get; }
    }
}
