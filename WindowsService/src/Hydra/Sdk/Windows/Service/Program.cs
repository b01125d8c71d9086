/*
 * Entry point that installs or uninstalls the service from the command line, or runs it under the
 * Service Control Manager. With two arguments, the second becomes the service name and the first
 * picks the action. Installing goes through an AssemblyInstaller over this assembly and then
 * replaces the service's security descriptor with sc. Uninstalling stops the running service
 * before removing it. With no arguments the service is run, and any other count does nothing.
 * Helper exceptions are logged, rethrown, then logged again by Main and not rethrown further.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using Hydra.Sdk.Common.Logger;

namespace Hydra.Sdk.Windows.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // arguments count = 2
                // first is command (-install or -uninstall), second is service name
                if (args.Length == 2)
                {
                    // Must be set before any installer is built, because ProjectInstaller reads
                    // this name when it is constructed, and the install and stop checks query the
                    // service under it.
                    ServiceNameProvider.Name = args[1];
                    switch (args[0])
                    {
                            case "-install":
                                InstallService();
                                GrantServiceRights(args[1]);
                                break;

                            case "-uninstall":
                                // Stopping first lets a running service be uninstalled; if the
                                // stop times out it throws, and the uninstall is skipped.
                                StopService();
                                UninstallService();
                                break;

                        default:
                            {
                                HydraLogger.Error("[Hydra Service] Unknown command " + args[0]);
                                break;
                            }
                    }

                    // Install and uninstall never fall through to running the service.
                    return;
                }

                //when no arguments - start service
                if (args.Length == 0)
                {
                    // The service name is not set on this path; ServiceBase.Run blocks until the
                    // service stops.
                    ServiceBase.Run(new ServiceBase[] { new VpnService() });
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Error("[Hydra Service] Unexpected exception at Main", ex);
            }
        }

        private static void UninstallService()
        {
            // Uninstalling a service that is not registered does nothing.
            if (!IsInstalled())
            {
                return;
            }
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    IDictionary state = new Hashtable();
                    // The installer finds the [RunInstaller(true)] classes of the assembly, such
                    // as ProjectInstaller, and removes what they registered.
                    installer.Uninstall(state);
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Error("[Hydra Service] Error uninstalling service", ex);
                throw;
            }
        }

        private static void StopService()
        {
            if (!IsInstalled())
            {
                return;
            }

            using (var controller = new ServiceController(ServiceNameProvider.Name))
            {
                try
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        // Waits at most ten seconds; if the service has not stopped by then,
                        // WaitForStatus throws, and the exception is logged and rethrown here.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch (Exception ex)
                {
                    HydraLogger.Error("[Hydra Service] Error stopping service", ex);
                    throw;
                }
            }
        }

        private static void GrantServiceRights(string serviceName)
        {
            //set the service security descriptor so that all users may query and start it
            if (serviceName.IndexOf('"') >= 0)
            {
                // The name is wrapped in double quotes on the sc command line, so a name
                // containing one gets no new descriptor instead of being passed to sc.
                return;
            }

            var processInfo = new ProcessStartInfo();
            processInfo.FileName = "sc";
            // sc sdset replaces the whole security descriptor of the named service with the SDDL
            // string that follows the quoted name.
            processInfo.Arguments = "sdset \"" + serviceName + "\" D:(A;;CCLCSWRPLOCRRC;;;WD)(A;;CCLCSWRPWPDTLOCRRC;;;SY)(A;;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;BA)(A;;CCLCSWLOCRRC;;;IU)(A;;CCLCSWLOCRRC;;;SU)S:(AU;FA;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;WD)";
            processInfo.UseShellExecute = true;
            // The runas verb with shell execute starts sc elevated; WaitForExit makes installing
            // finish only after sc has, and the null check covers a start that returns no process.
            processInfo.Verb = "runas";
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.CreateNoWindow = true;
            var process = Process.Start(processInfo);
            process?.WaitForExit();
        }

        private static void InstallService()
        {
            if (IsInstalled())
            {
                return;
            }

            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    // The same state dictionary goes to Install, Commit and Rollback, so each step
                    // sees what the earlier ones recorded.
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch (Exception ex)
                    {
                        HydraLogger.Error("[Hydra Service] Error installing service", ex);
                        try
                        {
                            // Undoes a partly finished install; a rollback failure is only logged,
                            // and the original exception is still rethrown below.
                            installer.Rollback(state);
                        }
                        catch
                        {
                            HydraLogger.Error("[Hydra Service] Could not rollback installing service", ex);
                        }
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Error("[Hydra Service] Error installing service", ex);
                throw;
            }
        }

        private static bool IsInstalled()
        {
            using (var controller = new ServiceController(ServiceNameProvider.Name))
            {
                try
                {
                    // Reading Status throws when no service of that name exists; any exception
                    // here is taken to mean not installed.
                    ServiceControllerStatus status = controller.Status;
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
            // The null command line gives no installer options; UseNewContext makes the installer
            // create a new install context for this run.
            return new AssemblyInstaller(typeof(VpnService).GetTypeInfo().Assembly, null) { UseNewContext = true };
        }

        private static void ExtractResource(string resource, string path)
        {
            // Copies an embedded resource into a file of the same name under the given directory,
            // and does nothing when no resource has that name.
            var stream = typeof(Program).GetTypeInfo().Assembly.GetManifestResourceStream(resource);

            if (stream == null)
            {
                return;
            }

            var buffer = new byte[stream.Length];

            stream.Read(buffer, 0, buffer.Length);

            System.IO.File.WriteAllBytes(System.IO.Path.Combine(path, resource), buffer);
        }
    }
}
