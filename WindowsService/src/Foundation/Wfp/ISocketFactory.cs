/*
 * Creates sockets and takes them back for destruction through DestroySocket.
 */
using System.Net.Sockets;

namespace WindowsService.Foundation.Wfp
{
    interface ISocketFactory
    {
        Socket CreateSocket();
        void DestroySocket(Socket socket);
    }
}
