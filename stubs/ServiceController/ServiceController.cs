// Stand-in for System.ServiceProcess.ServiceController, which Mono does not implement (its Status
// throws NotImplementedException) and which needs the Windows service control manager. The SDK is
// built against this one on non-Windows builds. A service counts as installed when the host
// application's appSettings name its executable under the key "service:<service name>" (a path
// relative to the application's directory, or absolute); Start runs that executable under the SCM
// stand-in ServiceHost.exe, which lies in the application's directory, and Stop asks the host to
// stop it.
// Services started here are known to this process only.

using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, ServiceProcess> Services = new Dictionary<string, ServiceProcess>();

        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Throws InvalidOperationException for a service that is not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (ExecutablePath == null)
                {
                    throw new InvalidOperationException($"Service {name} was not found.");
                }

                lock (Services)
                {
                    return Services.TryGetValue(name, out var service) ? service.Status : ServiceControllerStatus.Stopped;
                }
            }
        }

        public bool CanStop => Status == ServiceControllerStatus.Running;

        private string ExecutablePath
        {
            get
            {
                var path = ConfigurationManager.AppSettings["service:" + name];
                return path == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
        }

        public void Start(string[] args)
        {
            if (Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException($"Service {name} is already running.");
            }

            var host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceHost.exe");
            var arguments = new[] { host, ExecutablePath }.Concat(args).Select(x => "\"" + x + "\"");
            var process = Process.Start(new ProcessStartInfo
            {
                // The runtime that runs this program runs the host too.
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                Arguments = string.Join(" ", arguments),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });

            lock (Services)
            {
                Services[name] = new ServiceProcess(process);
            }
        }

        public void Stop()
        {
            lock (Services)
            {
                if (Services.TryGetValue(name, out var service))
                {
                    service.Stop();
                }
            }
        }

        /// <summary>
        /// Throws TimeoutException when the status is not reached in time.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            ServiceProcess service;
            lock (Services)
            {
                Services.TryGetValue(name, out service);
            }

            var reached = service == null
                ? desiredStatus == ServiceControllerStatus.Stopped
                : service.WaitFor(desiredStatus, timeout);
            if (!reached)
            {
                throw new TimeoutException($"Service {name} did not reach {desiredStatus}.");
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// One run of the host: Running once the host reports that OnStart has returned, Stopped
        /// once the host has exited.
        /// </summary>
        private sealed class ServiceProcess
        {
            private readonly Process host;
            private readonly ManualResetEvent running = new ManualResetEvent(false);

            public ServiceProcess(Process host)
            {
                this.host = host;
                host.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null && e.Data.StartsWith("Running", StringComparison.Ordinal))
                    {
                        running.Set();
                    }
                };
                host.BeginOutputReadLine();
            }

            public ServiceControllerStatus Status
            {
                get
                {
                    if (host.HasExited)
                    {
                        return ServiceControllerStatus.Stopped;
                    }

                    return running.WaitOne(0) ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
                }
            }

            public void Stop()
            {
                if (!host.HasExited)
                {
                    host.StandardInput.WriteLine();
                }
            }

            public bool WaitFor(ServiceControllerStatus desiredStatus, TimeSpan timeout)
            {
                var milliseconds = (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue);
                if (desiredStatus == ServiceControllerStatus.Stopped)
                {
                    return host.WaitForExit(milliseconds);
                }

                // A host that ends before reporting never gets there.
                var exited = new ManualResetEvent(false);
                host.EnableRaisingEvents = true;
                host.Exited += (sender, e) => exited.Set();
                if (host.HasExited)
                {
                    exited.Set();
                }

                return WaitHandle.WaitAny(new WaitHandle[] { running, exited }, milliseconds) == 0 && Status == desiredStatus;
            }
        }
    }
}
