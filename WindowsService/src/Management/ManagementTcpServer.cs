/*
 * Accepts management connections on a loopback port chosen by the caller. It splits each
 * connection's text stream into commands and raises DataReceived for each one with the client
 * attached, so SendResponse can write the reply back. Each client is read on its own task. If
 * accepting fails, including after Stop, Failed is raised.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WindowsService.Management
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

        /// <summary>
        /// Reads commands from one client until it closes the connection; each command ends with
        /// "#" outside its strings, which is not passed on.
        /// </summary>
        private void ProcessClient(TcpClient client)
        {
            var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            var data = new StringBuilder();
            var inString = false;
            var escaped = false;
            try
            {
                int symbol;
                // Read returns -1 when the client closes, and text after the last "#" is then
                // dropped. For {"a":"x\"#"}# the escaped quote does not end the string, so the
                // first "#" is kept and the second ends the command {"a":"x\"#"}.
                while ((symbol = reader.Read()) >= 0)
                {
                    // Inside a JSON string, such as the engine configuration, "#" is text.
                    if (symbol == '#' && !inString)
                    {
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(data.ToString(), client));
                        data.Clear();
                        continue;
                    }

                    data.Append((char)symbol);
                    if (escaped)
                    {
                        escaped = false;
                    }
                    else if (symbol == '\\')
                    {
                        // A backslash escapes only inside a string; the character after it is
                        // appended but never toggles inString.
                        escaped = inString;
                    }
                    else if (symbol == '"')
                    {
                        inString = !inString;
                    }
                }
            }
            catch
            {
                // A read or handler error closes only this connection; other clients and the
                // listener keep running.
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

            // Starts an asynchronous write with no callback and returns at once; nothing marks the
            // end of the reply, which is the whole JSON text.
            stream.BeginWrite(sendData, 0, sendData.Length, null, null);
        }
    }
}
