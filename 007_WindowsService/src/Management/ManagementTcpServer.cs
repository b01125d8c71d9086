using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Service.Management
{
    internal class ManagementTcpServer
    {
        private readonly TcpListener _tcpListener;

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler Failed;

        public ManagementTcpServer(int port)
        {
            _tcpListener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _tcpListener.Start();

            Task.Run(() => Listen());
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _tcpListener.AcceptTcpClient();

                    Task.Run(() => ProcessClient(client));
                }
            }
            catch (SocketException)
            {
                //listener exception
                Failed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ProcessClient(TcpClient client)
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var response = new byte[client.Available];
                    if (stream.Read(response, 0, response.Length) == 0)
                    {
                        if (stream.DataAvailable)
                        {
                            continue;
                        }

                        break;
                    }

                    var data = Encoding.UTF8.GetString(response);

                    DataReceived?.Invoke(this, new DataReceivedEventArgs(data, client));
                }
            }
            catch
            {
                client.Close();
            }
        }

        public void Stop()
        {
            _tcpListener.Stop();
        }

        public void SendResponse(string response, TcpClient client)
        {
            var stream = client.GetStream();

            var sendData = Encoding.UTF8.GetBytes(response);

            stream.BeginWrite(sendData, 0, sendData.Length, null, null);
        }
    }
}
