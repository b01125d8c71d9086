/*
 * Creates IPv4 TCP stream sockets and disposes them when they are destroyed; SocketFactoryRegistry
 * uses it whenever no override factory is registered.
 */
using System.Net.Sockets;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Wfp
{
    internal sealed class DefaultSocketFactory : ISocketFactory
    {
        public Socket CreateSocket()
        {
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public void DestroySocket(Socket socket)
        {
            socket.Dispose();
        }
    }
}
