/*
 * Hands out sockets from a registered override factory or from the default IPv4 TCP factory, and
 * records which factory made each socket. DestroySocket gives each socket back to the factory that
 * made it. A socket created while an override was active is still destroyed by that override after
 * the override is removed. Only one override may be registered at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Wfp
{
    internal sealed class SocketFactoryRegistry : ISocketFactory
    {
        private readonly ISocketFactory defaultSocketFactory;
        private readonly ConcurrentDictionary<Socket, ISocketFactory> createdSockets;
        private ISocketFactory overridenSocketFactory;

        internal SocketFactoryRegistry()
        {
            this.defaultSocketFactory = new DefaultSocketFactory();
            this.createdSockets = new ConcurrentDictionary<Socket, ISocketFactory>();
        }

        public IDisposable RegisterSocketFactoryOverride(ISocketFactory socketFactory)
        {
            // Registering a second override before the first handle is disposed throws
            // InvalidOperationException.
            if (this.overridenSocketFactory != null)
            {
                throw new InvalidOperationException();
            }

            this.overridenSocketFactory = socketFactory;

            return Disposable.Create(() =>
            {
                this.overridenSocketFactory = null;
            });
        }

        Socket ISocketFactory.CreateSocket()
        {
            var socketFactory = this.overridenSocketFactory ?? this.defaultSocketFactory;
            var createdSocket = socketFactory.CreateSocket();

            this.createdSockets.TryAdd(createdSocket, socketFactory);

            return createdSocket;
        }

        void ISocketFactory.DestroySocket(Socket socket)
        {
            // A socket this registry did not create, or one already destroyed, is not found and is
            // left untouched.
            if (this.createdSockets.TryRemove(socket, out var socketFactory))
            {
                socketFactory.DestroySocket(socket);
            }
        }
    }
}
