// Stand-in for the Windows service control manager (SCM), which this machine lacks: Mono's
// ServiceBase.Run only prints "Use mono-service...". It runs a service executable as the SCM
// would: the executable's Main with no arguments, then OnStart with the start arguments, and
// OnStop when a stop is requested: a line (or the end) on standard input, or the service's own
// Stop(). Mono's ServiceBase hands the services to its internal RunService hook, and Stop()
// signals its internal stop_event when one is set; this host uses both.
//
// Usage: mono ServiceHost.exe <path to service .exe> [start arguments...]

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace ServiceHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ServiceHost <service.exe> [start arguments...]");
                return 2;
            }

            var executable = Path.GetFullPath(args[0]);
            // Its own application domain makes the service executable the entry assembly, as in a
            // process the SCM starts.
            var domain = AppDomain.CreateDomain(
                Path.GetFileNameWithoutExtension(executable),
                null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(executable) });
            var runner = (ServiceRunner)domain.CreateInstanceFromAndUnwrap(
                typeof(ServiceRunner).Assembly.Location,
                typeof(ServiceRunner).FullName);
            runner.Hook(args.Skip(1).ToArray());
            return domain.ExecuteAssembly(executable, new string[0]);
        }
    }

    /// <summary>
    /// Lives in the service's domain and takes the part of the SCM there.
    /// </summary>
    public sealed class ServiceRunner : MarshalByRefObject
    {
        private const BindingFlags Instance = BindingFlags.NonPublic | BindingFlags.Instance;

        private string[] startArguments;

        public void Hook(string[] arguments)
        {
            startArguments = arguments;
            var hook = typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static);
            hook.SetValue(null, Delegate.CreateDelegate(hook.FieldType, this, typeof(ServiceRunner).GetMethod(nameof(Run), Instance)));
        }

        /// <summary>
        /// Called from ServiceBase.Run; returns, and so lets Main return, once the services have
        /// stopped.
        /// </summary>
        private void Run(ServiceBase[] services)
        {
            var stopRequested = new ManualResetEvent(false);
            foreach (var service in services)
            {
                typeof(ServiceBase).GetField("stop_event", Instance).SetValue(service, stopRequested);
                Report($"Starting {service.ServiceName} with [{string.Join(", ", startArguments)}]");
                typeof(ServiceBase).GetMethod("OnStart", Instance).Invoke(service, new object[] { startArguments });
                Report($"Running {service.ServiceName}");
            }

            new Thread(() =>
            {
                Console.In.ReadLine();
                stopRequested.Set();
            }) { IsBackground = true }.Start();

            stopRequested.WaitOne();
            foreach (var service in services)
            {
                Report($"Stopping {service.ServiceName}");
                typeof(ServiceBase).GetMethod("OnStop", Instance).Invoke(service, null);
            }
        }

        /// <summary>
        /// The program that started the host may be gone, and its end of the output with it.
        /// </summary>
        private static void Report(string line)
        {
            try
            {
                Console.WriteLine(line);
            }
            catch (IOException)
            {
            }
        }
    }
}
