/*
 * Starts the hydra executable as a hidden child process and returns what a caller needs to talk to
 * it: a named synchronization event, the running Process and the executable path, bundled in
 * MelraDorConnectParameters. The path comes from HydraExecutablePathProvider and is checked before
 * anything is created. The event is created before the process so its name can be put on the
 * child's command line. If anything fails after the event exists, the event and any started
 * process are disposed before the exception propagates.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using WindowsService.Foundation.Common;
using WindowsService.Foundation.Common.Interop;
using WindowsService.Foundation.Common.Threading;
using WindowsService.Foundation.ExtProc.Hydra;
using WindowsService.Foundation.Sdk;

#endregion

namespace WindowsService.Foundation.Vpn.Hydra
{
    internal sealed class DefaultHydraLauncher : HydraLauncherBase
    {
        private readonly HydraExecutablePathProvider pathProvider;
        private readonly IPathCatalog pathCatalog;

        public DefaultHydraLauncher(HydraExecutablePathProvider pathProvider, IPathCatalog pathCatalog)
        {
            this.pathProvider = pathProvider;
            this.pathCatalog = pathCatalog;
        }

        public override async Task<MelraDorConnectParameters> Launch(bool enableHydraLogs)
        {
            // The provider may return the 32-bit path without checking that it exists, so the
            // checks below are the guard before Process.Start.
            var path = this.pathProvider.GetExecutablePath();

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FileNotFoundException("Hydra executable path should not be empty!", path);
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Hydra executable file doesn't exist.", path);
            }

            if (File.GetAttributes(path).HasFlags(FileAttributes.Directory))
            {
                throw new FileNotFoundException("Hydra executable is not a file.", path);
            }

            // Unless the inherited DisableSwitchToMTA flag is set, the rest of the method runs
            // after awaiting Context.SwitchToThreadPool(false).
            if (!DisableSwitchToMTA)
            {
                await Context.SwitchToThreadPool(false);
            }

            var eventName = CreateRandomEventName();
            // Manual-reset and initially unsignaled, so once signaled it stays signaled for every
            // waiter until reset; the createdNew result is discarded.
            EventWaitHandle syncHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out _);

            try
            {
                // An empty log root is passed to the argument builder when logging is off;
                // otherwise logs go under WriteRootCommonDataPath\logs.
                var logRootPath = string.Empty;

                if (enableHydraLogs)
                {
                    logRootPath = Path.Combine(this.pathCatalog.WriteRootCommonDataPath, "logs");
                }

                var arguments = BuildDefaultArgumentsList(eventName, logRootPath);

                // Output and error are redirected, so whoever holds the returned Process must read
                // those streams or the child can block once a pipe buffer fills.
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = string.Join(" ", arguments),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });

                try
                {
                    if (process == null)
                    {
                        throw new ExtProcException("Failed to start the process.");
                    }

                    // Ownership of the handle and the process moves to the returned parameters;
                    // once this returns, neither catch block disposes them.
                    return new MelraDorConnectParameters(eventName, syncHandle, process, path);
                }
                catch
                {
                    process?.Dispose();
                    throw;
                }
            }
            catch
            {
                syncHandle.Dispose();
                throw;
            }
        }

        public override string GetIsolatedStoragePath()
        {
            return this.pathProvider.BuildIsolatedStoragePath();
        }
    }
}
