using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Hydra.Sdk.Vpn2.Service;
using Hydra.Sdk.Vpn2.Service.EventsHandling;
using Newtonsoft.Json;

namespace Hydra.Sdk.Windows.Service.Management
{
    internal class EventsTcpServer
    {
        private readonly TcpListener tcpListener;
        private readonly IVpnClient vpnClient;

        private readonly List<TcpClient> connectedClients = new List<TcpClient>();

        public EventsTcpServer(IVpnClient vpnClient)
        {
            this.vpnClient = vpnClient;
            this.vpnClient.Connected -= VpnClientOnConnected;
            this.vpnClient.Disconnected -= VpnClientOnDisconnected;
            this.vpnClient.StatisticsChanged -= VpnClientOnStatisticsChanged;
            this.vpnClient.Connected += VpnClientOnConnected;
            this.vpnClient.Disconnected += VpnClientOnDisconnected;
            this.vpnClient.StatisticsChanged += VpnClientOnStatisticsChanged;
            this.vpnClient.ConnectedServerChanged += VpnClientOnConnectedServerChanged;

            tcpListener = new TcpListener(IPAddress.Loopback, 0);
        }

        public int Start()
        {
            tcpListener.Start();

            Task.Factory.StartNew(Listen);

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

        private void ProcessClient(TcpClient client)
        {
            connectedClients.Add(client);
        }

        private void SendEvent(object ev)
        {
            var json = JsonConvert.SerializeObject(ev, Formatting.None);

            var message = Encoding.UTF8.GetBytes(json);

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

        private void VpnClientOnConnected(object sender, VpnConnectedEventArgs vpnConnectedEventArgs)
        {
            var ev = new {type = "connected"};
            SendEvent(ev);
        }

        private void VpnClientOnDisconnected(object sender, VpnDisconnectedEventArgs e)
        {
            var ev = new { type = "disconnected" };
            SendEvent(ev);
        }

        private void VpnClientOnStatisticsChanged(object sender, VpnStatisticsChangedEventArgs e)
        {
            var ev = new { type = "statistics", bytesReceived = e.Data.BytesReceived, bytesSent = e.Data.BytesSent};
            SendEvent(ev);
        }

        private void VpnClientOnConnectedServerChanged(object sender, VpnConnectedServerEventArgs vpnConnectedServerEventArgs)
        {
            var ev = new { type = "connectedServer", connectedServer = vpnConnectedServerEventArgs.Info?.ConnectedServer?.ToString() };
            SendEvent(ev);
        }
    }
}
