// Shared by the HTTP stand-ins (stubs/Backend, stubs/Firebase): an HTTP server on 127.0.0.1 that
// hands each request to the stand-in's own Handle.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace StandIns
{
    public abstract class LoopbackHttpServer : IDisposable
    {
        private HttpListener listener;

        public int Port { get; private set; }

        /// <summary>
        /// Port 0 takes a free loopback port, read back from <see cref="Port"/>.
        /// </summary>
        public void Start(int port = 0)
        {
            Port = port == 0 ? FreeLoopbackPort() : port;
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            listener?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        protected abstract void Handle(HttpListenerContext context);

        private static int FreeLoopbackPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                var _ = Task.Run(() => Handle(context));
            }
        }
    }
}
