/*
 * Runs a loopback TCP management endpoint on a port the OS chooses. Run publishes that port and
 * then serves one client at a time. For each client it writes the configuration and a start_hydra
 * command, each ended by '#'. It then reads lines of the form ">NAME:field,field" and turns STATE
 * and BYTECOUNT lines into events. Configuration must be set before a client connects. Failures
 * raise StateChanged with "exiting" and stop the listener, and IsRunning is the flag both loops
 * check.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Hydra.Sdk.Common.Logger;

namespace Hydra.Sdk.Vpn2.Server
{
    internal class HydraServer
    {
        private readonly IPAddress ipAddress;
        private readonly object isRunningLocker = new object();
        private bool isRunning;
        private TcpListener listener;

        internal HydraServer()
        {
            ipAddress = IPAddress.Loopback;
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<BytesCountChangedEventArgs> BytesCountChanged;
        public int Port { get; private set; }
        public string Configuration { get; set; }

        public bool IsRunning
        {
            get
            {
                lock (isRunningLocker)
                {
                    return isRunning;
                }
            }
            set
            {
                lock (isRunningLocker)
                {
                    isRunning = value;
                }
            }
        }

        /// <summary>
        /// Run is async void. It returns to the caller at the first await, after Port and IsRunning
        /// are already set, which lets Connect read Port right after calling it.
        /// </summary>
        public async void Run()
        {
            // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint.
            listener = new TcpListener(ipAddress, 0);
            listener.Start();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            IsRunning = true;
            while (isRunning)
                try
                {
                    var client = await listener.AcceptTcpClientAsync();
                    // Because Process is awaited inside the loop, the next client is accepted only
                    // after this connection's read loop ends.
                    await Process(client);
                }
                catch (Exception)
                {
                    // Any accept or processing failure is reported as "exiting", which the client
                    // treats as a disconnect; Stop ending the pending accept is no failure.
                    if (IsRunning)
                        StateChanged.Invoke(this, new StateChangedEventArgs(DateTime.Now, "exiting"));
                    Stop();
                }
        }

        public void Stop()
        {
            IsRunning = false;
            listener?.Stop();
        }

        private async Task Process(TcpClient client)
        {
            var endpoint = client.Client.RemoteEndPoint.ToString();
            HydraLogger.Trace("Received management connection from " + endpoint);

            try
            {
                using (var stream = client.GetStream())
                {
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        using (var writer = new System.IO.StreamWriter(stream))
                        {
                            writer.AutoFlush = true;

                            // Removing CR, LF and tab puts the config on one line. For example,
                            // "{\n\t\"a\": 1\n}" becomes "{\"a\": 1}", and spaces stay.
                            var json = Configuration.Replace("\r", string.Empty).Replace("\n", string.Empty)
                                .Replace("\t", string.Empty);
                            writer.Write(json);
                            writer.Write("#");

                            // The flat JSON is embedded as a string value. Backslashes are doubled
                            // first and quotes escaped second, so {"a":1} becomes {\"a\":1}.
                            // Reversing the order would double the backslashes added for the
                            // quotes.
                            var jsonCommand =
                                $"{{\"cmd\":{{\"name\":\"start_hydra\",\"json_config\":\"{json.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"}}}}";
                            writer.Write(jsonCommand);
                            writer.Write("#");

                            while (isRunning)
                            {
                                var read = await reader.ReadLineAsync();
                                // A closed stream (null) or a line without '>' ends the loop
                                // quietly. The client is then closed without raising any event.
                                if (read == null || !read.StartsWith(">"))
                                    break;
                                read = read.Substring(1);
                                // ">STATE:1,CONNECTED,ok" gives ["STATE", "1,CONNECTED,ok"]. A
                                // payload with another colon gives three parts, and ">STATE:"
                                // gives one part; either ends the loop.
                                var pair = read.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                                if (pair.Length != 2)
                                    break;
                                var command = pair[0];
                                // Empty fields keep their places.
                                var data = pair[1].Split(new[] {','}, StringSplitOptions.None);

                                ProcessCommand(command, data);
                            }

                            client.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                HydraLogger.Trace($"Hydra management connection closed");
                if (client.Connected)
                    client.Close();
                // Parse and index failures from ProcessCommand land here too. Each failure reports
                // "exiting", and Stop then ends Run's accept loop.
                StateChanged.Invoke(this, new StateChangedEventArgs(DateTime.Now, "exiting"));
                Stop();
            }
        }

        /// <summary>
        /// Names other than STATE and BYTECOUNT are ignored. STATE needs at least three fields, and
        /// its third field is read but not passed on. For example, "BYTECOUNT" with ["1024","2048"]
        /// raises BytesIn 1024 and BytesOut 2048.
        /// </summary>
        private void ProcessCommand(string name, string[] data)
        {
            switch (name)
            {
                case "STATE":
                    // The first field is the report's time in seconds since 1970, UTC.
                    var date = long.Parse(data[0]);
                    var state = data[1];
                    var message = data[2];
                    // The resulting DateTime has Kind Utc, while the server's own "exiting"
                    // reports use local DateTime.Now.
                    var dt = DateTimeOffset.FromUnixTimeSeconds(date).UtcDateTime;
                    StateChanged?.Invoke(this, new StateChangedEventArgs(dt, state));

                    break;
                case "BYTECOUNT":
                    var bytesIn = long.Parse(data[0]);
                    var bytesOut = long.Parse(data[1]);
                    BytesCountChanged?.Invoke(this, new BytesCountChangedEventArgs(bytesIn, bytesOut));

                    break;
            }
        }
    }
}
