/*
 * Carries one command text together with the client connection it arrived on, so the reply can be
 * written back to that same client.
 */
using System;
using System.Net.Sockets;

namespace WindowsService.Management
{
    internal class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; }
        public TcpClient Client { get; }

        public DataReceivedEventArgs(string data, TcpClient client)
        {
            Data = data;
            Client = client;
        }
    }
}
