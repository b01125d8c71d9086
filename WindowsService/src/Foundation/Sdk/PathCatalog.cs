/*
 * Builds the service's data folder paths: the common application data folder joined with this
 * assembly's GetProductName value, fixed at construction, plus a "system" subfolder recomputed on
 * each read.
 */
using System;
using System.IO;
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Sdk
{
    internal sealed class PathCatalog : IPathCatalog
    {
        public string WriteRootCommonDataPath => Path.Combine(ApplicationCommonDataPath, "system");

        public string ApplicationCommonDataPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            typeof(PathCatalog).Assembly.GetProductName()
        );
    }
}
