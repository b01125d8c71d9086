/*
 * Entry point that either installs or removes the Windows service, or runs it. It first narrows
 * where the process loads native DLLs from. Two arguments select install or uninstall for a named
 * service; no arguments build the container and run VpnService. Any other argument count does
 * nothing after the DLL setup.
 */
using Hydra.Sdk.Windows.Logger;
using WindowsService.Foundation.Common.Interop;
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using Hydra.Sdk.Windows.IoC;
using WindowsService.Foundation.Networking.Routing;
using WindowsService.Foundation.Sdk;

namespace WindowsService
{
    static class Program
    {
        internal delegate bool SetDefaultDllDirectoriesInvoker(uint directoryFlags);

        private static void Main(string[] args)
        {
            SetDefaultDllDirectories();

            // args[0] is the command and args[1] the service name; the name is stored first
            // because IsInstalled, StopService and ProjectInstaller all read it from
            // ServiceNameProvider. An unknown command does nothing more.
            if (args.Length == 2)
            {
                ServiceNameProvider.Name = args[1];
                switch (args[0])
                {
                    case "-install":
                        InstallService();
                        GrantServiceRights(args[1]);
                        break;

                    case "-uninstall":
                        StopService();
                        UninstallService();
                        break;
                }
            }
            else if (args.Length == 0)
            {
                HydraServiceBootstrapper.Bootstrap();

                var servicesToRun = new ServiceBase[]
                {
                    new VpnService()
                };
                ServiceBase.Run(servicesToRun);
            }
        }

        private static void SetDefaultDllDirectories()
        {
            try
            {
                var systemPath = new StringBuilder(256);
                var res = UnsafeNativeMethods.GetSystemDirectory(systemPath, 256);
                if (res <= 0)
                {
                    HydraLogger.Trace("Unable to find system directory.");
                    return;
                }
                // Replaces the whole process PATH with only the system directory, so PATH-based
                // lookups in this process and its children see nothing else.
                Environment.SetEnvironmentVariable("PATH", systemPath.ToString());

                // Loads kernel32 by full path and looks up the export by name, so on systems
                // without SetDefaultDllDirectories the method logs and returns instead of failing
                // to bind.
                var kernelModule = UnsafeNativeMethods.LoadLibrary(Path.Combine(systemPath.ToString(), "kernel32.dll"));

                var setDefaultDllDirectoriesAddress = UnsafeNativeMethods.GetProcAddress(kernelModule, "SetDefaultDllDirectories");
                if (setDefaultDllDirectoriesAddress == IntPtr.Zero)
                {
                    HydraLogger.Trace("Unable to find SetDefaultDllDirectories function.");
                    return;
                }

                var setDefaultDllDirectories = Marshal.GetDelegateForFunctionPointer(setDefaultDllDirectoriesAddress, typeof(SetDefaultDllDirectoriesInvoker));

                // Passes the flag 0x1000; any failure here or above is only logged, so startup
                // continues with the search order unchanged.
                var success = (bool)setDefaultDllDirectories.DynamicInvoke(0x00001000u);
                if (!success)
                {
                    HydraLogger.Trace("Something goes wrong with setting default DLL directories.");
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during set default DLL directories, error message is [{ex.Message}]");
            }
        }

        private static void UninstallService()
        {
            if (!IsInstalled())
            {
                return;
            }

            using (AssemblyInstaller inst = GetInstaller())
            {
                IDictionary state = new Hashtable();
                inst.Uninstall(state);
            }
        }

        private static void StopService()
        {
            if (!IsInstalled())
            {
                return;
            }

            using (ServiceController controller = new ServiceController(ServiceNameProvider.Name))
            {
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    controller.Stop();
                    // Waits at most 10 seconds; WaitForStatus throws on timeout, which leaves Main
                    // before UninstallService runs.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                }
            }
        }
    
        private static void GrantServiceRights(string serviceName)
        {
            // A double quote would close the quoted name argument early, so such names skip the
            // rights step entirely.
            if (serviceName.IndexOf('"') >= 0)
            {
                return;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "sc";
            // Rewrites the service's security descriptor with this fixed SDDL string via sc sdset.
            startInfo.Arguments = $"sdset \"{serviceName}\" D:(A;;CCLCSWRPLOCRRC;;;WD)(A;;CCLCSWRPWPDTLOCRRC;;;SY)(A;;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;BA)(A;;CCLCSWLOCRRC;;;IU)(A;;CCLCSWLOCRRC;;;SU)S:(AU;FA;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;WD)";
            startInfo.UseShellExecute = true;
            // The runas verb with shell execute asks Windows for elevation; Start can return null,
            // hence the null-conditional wait.
            startInfo.Verb = "runas";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            Process.Start(startInfo)?.WaitForExit();
        }

        private static void InstallService()
        {
            if (IsInstalled())
            {
                return;
            }

            using (AssemblyInstaller inst = GetInstaller())
            {
                IDictionary state = new Hashtable();
                try
                {
                    // Commit runs only after Install succeeds; any exception from either rolls
                    // back with the same state dictionary and is rethrown.
                    inst.Install(state);
                    inst.Commit(state);
                }
                catch
                {
                    inst.Rollback(state);
                    throw;
                }
            }
        }

        private static bool IsInstalled()
        {
            using (ServiceController controller = new ServiceController(ServiceNameProvider.Name))
            {
                try
                {
                    // Reading Status throws when no service has this name; any exception is
                    // treated as not installed.
                    var status = controller.Status;
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        private static AssemblyInstaller GetInstaller()
        {
            // Runs the RunInstaller-marked installers in this assembly, such as ProjectInstaller;
            // null passes no command-line options to the installer context.
            return new AssemblyInstaller(
                typeof(VpnService).Assembly, null)
            {
                UseNewContext = true
            };
        }

        private static void ExtractResource(string resource, string path)
        {
            var stream = typeof(Program).GetTypeInfo().Assembly.GetManifestResourceStream(resource);
            if (stream == null)
            {
                return;
            }
            
            // Sizes the buffer from the stream length, makes one Read call into it and writes it
            // under path, named after the resource.
            var file = new byte[stream.Length];
            stream.Read(file, 0, file.Length);
            File.WriteAllBytes(Path.Combine(path, resource), file);
        }
    }
}
