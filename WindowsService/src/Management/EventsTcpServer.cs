/*
 * Pushes VPN client events to local listeners as JSON. The constructor subscribes to the client's
 * connection, statistics and Fireshield events. Start opens a loopback listener on a port the
 * system picks and returns that port, and every accepted connection is kept in a list. Each event
 * handler builds an anonymous object, whose property names become the JSON keys, and broadcasts it
 * to all kept clients. Stop closes the listener, which ends the accept loop and also disconnects
 * the VPN client.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WindowsService.Foundation.Common;
using WindowsService.Foundation.ExtProc.Hydra;

namespace WindowsService.Management
{
    internal class EventsTcpServer
    {
        private readonly TcpListener tcpListener;
        private readonly VpnClient vpnClient;

        private readonly List<TcpClient> connectedClients = new List<TcpClient>();

        public EventsTcpServer(VpnClient vpnClient)
        {
            this.vpnClient = vpnClient;
            this.vpnClient.Connected -= VpnClientOnConnected;
            this.vpnClient.Disconnected -= VpnClientOnDisconnected;
            this.vpnClient.StatisticsChanged -= VpnClientOnStatisticsChanged;
            this.vpnClient.Connected += VpnClientOnConnected;
            this.vpnClient.Disconnected += VpnClientOnDisconnected;
            this.vpnClient.StatisticsChanged += VpnClientOnStatisticsChanged;
            this.vpnClient.FireshieldDomainBlocked += VpnClientOnFireshieldDomainBlocked;
            this.vpnClient.FireshieldUnsafeResourceBlocked += VpnClientOnFireshieldUnsafeResourceBlocked;

            // Port 0 lets the operating system choose a free port; Start reports the actual one
            // through LocalEndpoint.
            tcpListener = new TcpListener(IPAddress.Loopback, 0);
        }

        public int Start()
        {
            tcpListener.Start();

            Task.Factory.StartNew(Listen);

            // Read after Start, when the listener has been bound to its chosen port.
            return ((IPEndPoint)tcpListener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            tcpListener.Stop();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects; Stop makes this call throw SocketException,
                    // which leaves the loop.
                    var client = tcpListener.AcceptTcpClient();

                    Task.Factory.StartNew(() => ProcessClient(client));
                }
            }
            catch (SocketException)
            {
                vpnClient.Disconnect();
                //listener exception
            }
        }

        /// <summary>
        /// Clients are only recorded; nothing is read from them, and they only receive events.
        /// </summary>
        private void ProcessClient(TcpClient client)
        {
            connectedClients.Add(client);
        }

        private void SendEvent(object ev)
        {
            // Serialized on one line with no separator added, so a reader sees consecutive JSON
            // objects, for example
            // {"name":"connected"}{"name":"statistics","bytesReceived":10,"bytesSent":5}.
            var json = JsonConvert.SerializeObject(ev, Formatting.None);

            var message = Encoding.UTF8.GetBytes(json);

            // Iterates over a copy so that failing clients can be removed from the list inside the
            // loop; a client whose write throws is dropped and closed.
            foreach (var client in connectedClients.ToList())
            {
                try
                {
                    client.GetStream().Write(message, 0, message.Length);
                }
                catch
                {
                    connectedClients.Remove(client);
                    client.Close();
                }
            }
        }

        private void VpnClientOnConnected(object sender, System.EventArgs e)
        {
            var ev = new {name = "connected"};
            SendEvent(ev);
        }

        private void VpnClientOnDisconnected(object sender, ValueEventArgs<int> e)
        {
            // The error code from the client's event is passed on as errorCode.
            var ev = new { name = "disconnected", errorCode = e.Value };
            SendEvent(ev);
        }

        private void VpnClientOnStatisticsChanged(object sender, ValueEventArgs<TrafficCounters> e)
        {
            var ev = new { name = "statistics", bytesReceived = e.Value.Rx, bytesSent = e.Value.Tx};
            SendEvent(ev);
        }

        private void VpnClientOnFireshieldDomainBlocked(object sender, ValueEventArgs<long> e)
        {
            var ev = new { name = "fireshieldblock", domainsBlockedCount = e.Value };
            SendEvent(ev);
        }

        private void VpnClientOnFireshieldUnsafeResourceBlocked(object sender, ValueEventArgs<UnsafeBlockedResource> e)
        {
            var r = e.Value;
            var ev = new
            {
                name = "fireshieldunsaferesourceblock", resource = r.Resource, proto = r.Proto, port = r.Port, type = r.Type,
                categoryLabel = r.CategoryLabel, categoryId = r.CategoryId, sources = r.Sources, sourcesLength = r.SourcesLength,
                customLabels = r.CustomLabels, customLabelsLength = r.CustomLabelsLength, action = r.Action
            };
            SendEvent(ev);
        }
    }
}
