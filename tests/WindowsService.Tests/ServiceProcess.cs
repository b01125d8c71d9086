using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WindowsService.Tests
{
    /// <summary>
    /// The service started as its own process through the SCM stand-in, in a working directory of
    /// its own, with one management connection reused for every command as the SDK does.
    /// </summary>
    internal sealed class ServiceProcess : IDisposable
    {
        private readonly Process host;
        private readonly TcpClient client;

        private ServiceProcess(int clientProcessId)
        {
            WorkingDirectory = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkingDirectory);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var bin = Path.GetDirectoryName(typeof(ServiceProcess).Assembly.Location);
            host = Process.Start(new ProcessStartInfo
            {
                FileName = "mono",
                Arguments = $"\"{Path.Combine(bin, "ServiceHost.exe")}\" \"{Path.Combine(bin, "WindowsService.exe")}\" {Port} {clientProcessId}",
                WorkingDirectory = WorkingDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });

            // The host reports once OnStart has returned, that is, once the port listens.
            string line;
            while ((line = host.StandardOutput.ReadLine()) != null && !line.StartsWith("Running", StringComparison.Ordinal))
            {
            }

            client = new TcpClient();
            client.Connect(IPAddress.Loopback, Port);
        }

        public int Port { get; }

        public string WorkingDirectory { get; }

        /// <summary>
        /// The tables the NetFilter stand-in keeps, as it last wrote them.
        /// </summary>
        public JObject NetFilterDriver => ReadNetFilterDriver(WorkingDirectory);

        /// <summary>
        /// The tables the NetFilter stand-in last wrote in the given working directory.
        /// </summary>
        public static JObject ReadNetFilterDriver(string workingDirectory)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(workingDirectory, "netfilter-driver.json")));
        }

        public static ServiceProcess Start(int clientProcessId)
        {
            return new ServiceProcess(clientProcessId);
        }

        public static ServiceProcess Start()
        {
            return new ServiceProcess(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Sends one command, ended by "#", and reads the reply, one flat JSON object.
        /// </summary>
        public JObject Send(object command)
        {
            var stream = client.GetStream();
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command) + "#");
            stream.Write(data, 0, data.Length);

            var reply = new StringBuilder();
            var buffer = new byte[1024];
            while (reply.ToString().IndexOf('}') < 0)
            {
                var count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    throw new IOException("The service closed the connection without a reply.");
                }

                reply.Append(Encoding.UTF8.GetString(buffer, 0, count));
            }

            return JObject.Parse(reply.ToString());
        }

        public bool WaitForExit(TimeSpan timeout)
        {
            return host.WaitForExit((int)timeout.TotalMilliseconds);
        }

        public void Dispose()
        {
            client.Close();
            if (!host.HasExited)
            {
                host.StandardInput.WriteLine();
                if (!host.WaitForExit(10000))
                {
                    host.Kill();
                }
            }

            host.Dispose();
            Directory.Delete(WorkingDirectory, true);
        }
    }
}
