// Starts the sign-in service stand-in as its own process:
//   mono FirebaseStandIn.exe <port> [sign-in-data.json]
// It serves http://127.0.0.1:<port>/ until Ctrl+C; the data file defaults to sign-in-data.json
// beside the program.
using System;
using System.Threading;

namespace FirebaseStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: FirebaseStandIn.exe <port> [sign-in-data.json]");
                return 2;
            }

            var server = args.Length > 1 ? new SignInServer(args[1]) : new SignInServer();
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };

            server.Start(port);
            Console.WriteLine($"Sign-in stand-in listening on http://127.0.0.1:{server.Port}/");
            stopped.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
