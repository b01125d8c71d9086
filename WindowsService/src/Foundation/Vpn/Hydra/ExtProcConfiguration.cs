/*
 * Supplies the directory layout for the external hydra tools: 32-bit and 64-bit tool folders under
 * HydraExecutable beside the entry assembly, and isolated storage folders under the catalog's
 * common data root.
 */
#region Using Directives

using System.IO;
using System.Reflection;

using WindowsService.Foundation.Sdk;

#endregion

namespace WindowsService.Foundation.Vpn.Hydra
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class ExtProcConfiguration : IExtProcConfiguration
    {
        /// <summary>
        /// Resolved once, when the type is initialized, from the entry assembly's location.
        /// </summary>
        private static readonly string ToolsBase = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

        private readonly IPathCatalog pathCatalog;

        public ExtProcConfiguration(IPathCatalog pathCatalog)
        {
            this.pathCatalog = pathCatalog;
        }

        public string Tools32Directory => Path.Combine(ToolsBase, "HydraExecutable", "x32bit");

        public string Tools64Directory => Path.Combine(ToolsBase, "HydraExecutable", "x64bit");

        /// <summary>
        /// Only builds the path; nothing is created here.
        /// </summary>
        public string GetOrCreateIsolatedStorageDirectory(string key)
        {
            return Path.Combine(this.pathCatalog.WriteRootCommonDataPath, key);
        }
    }
}
