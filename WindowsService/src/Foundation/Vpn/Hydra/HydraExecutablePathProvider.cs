/*
 * Resolves where the hydra executable and its isolated storage folder live, using the paths from
 * IExtProcConfiguration. DefaultHydraLauncher calls GetExecutablePath before starting the process,
 * and its GetIsolatedStoragePath delegates to BuildIsolatedStoragePath.
 */
#region Using Directives

using System;
using System.IO;

using WindowsService.Foundation.FileSystemSecurity;

#endregion

namespace WindowsService.Foundation.Vpn.Hydra
{
    internal sealed class HydraExecutablePathProvider
    {
        private const string VpnToolName = "hydra.exe";
        private const string IsolatedStorageKey = "melrador";

        private readonly IExtProcConfiguration configuration;

        public HydraExecutablePathProvider(IExtProcConfiguration extProcConfiguration)
        {
            this.configuration = extProcConfiguration;
        }

        /// <summary>
        /// The 64-bit copy is chosen only when the OS is 64-bit and both its folder and file exist;
        /// otherwise the 32-bit path is returned without checking that the file exists.
        /// </summary>
        public string GetExecutablePath()
        {
            if (Environment.Is64BitOperatingSystem && this.configuration.Tools64Directory is not null && Directory.Exists(this.configuration.Tools64Directory))
            {
                var file64Path = Path.Combine(this.configuration.Tools64Directory, VpnToolName);
                if (File.Exists(file64Path))
                {
                    return file64Path;
                }
            }

            return Path.Combine(this.configuration.Tools32Directory, VpnToolName);
        }

        /// <summary>
        /// An existing folder has full access for the current user ensured on it before being
        /// returned; a missing folder is created and returned without that step.
        /// </summary>
        public string BuildIsolatedStoragePath()
        {
            var isolatedStoragePath = this.configuration.GetOrCreateIsolatedStorageDirectory(IsolatedStorageKey);
            var directoryInfo = new DirectoryInfo(isolatedStoragePath);

            if (directoryInfo.Exists)
            {
                directoryInfo.EnsureCurrentUserFullAccessRights();
                return isolatedStoragePath;
            }

            directoryInfo.Create();
            return isolatedStoragePath;
        }
    }
}
