// Starts the VPN backend stand-in as its own process:
//   mono BackendStandIn.exe <port> [data.json]
// It serves http://127.0.0.1:<port>/ until Ctrl+C; the data file defaults to backend-data.json
// beside the program.
using System;
using System.Threading;

namespace BackendStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: BackendStandIn.exe <port> [data.json]");
                return 2;
            }

            var server = args.Length > 1 ? new BackendServer(args[1]) : new BackendServer();
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };

            server.Start(port);
            Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{server.Port}/");
            stopped.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
