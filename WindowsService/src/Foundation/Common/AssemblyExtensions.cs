/*
 * Reads version and product metadata for an assembly from the Windows version resource of its file
 * on disk, and packs a Version into one integer. Each reader gets the file path through
 * GetAssemblyLocation and returns a fallback (UndefinedVersion, an empty string or 0) instead of
 * throwing when the path is null or the resource can't be read.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace WindowsService.Foundation.Common
{
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Packs Major, Minor and Build as decimal digit groups and drops Revision. Each part is
        /// clamped to at least 0 because unset Version parts are -1. Example: 3.2.15 gives 30000 +
        /// 200 + 15 = 30215, and 3.2 (Build -1) gives 30200.
        /// </summary>
        internal static int ToAppVersionInt32(this Version version)
        {
            return Math.Max(version.Major, 0)*10000 + Math.Max(version.Minor, 0)*100 + Math.Max(version.Build, 0);
        }

        internal static string GetProductName(this Assembly assembly)
        {
            var assemblyLocation = GetAssemblyLocation(assembly);

            if (assemblyLocation == null)
                return string.Empty;

            // SystemException covers the file and argument errors GetVersionInfo can raise, such
            // as a missing file; any other exception still propagates.
            try
            {
                return FileVersionInfo.GetVersionInfo(assemblyLocation).ProductName;
            }
            catch (SystemException)
            {
            }

            return string.Empty;
        }

        internal static Version UndefinedVersion { get; } = new Version(0, 0, 0, 0);

        internal static Version GetFileVersion(this Assembly assembly)
        {
            var assemblyLocation = GetAssemblyLocation(assembly);

            if (assemblyLocation == null)
                return UndefinedVersion;

            try
            {
                var info = FileVersionInfo.GetVersionInfo(assemblyLocation);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            catch (SystemException)
            {
            }

            return UndefinedVersion;
        }

        /// <summary>
        /// Same as GetFileVersion but built from three parts, so the result's Revision is -1 and
        /// its ToString() yields three fields.
        /// </summary>
        internal static Version GetFileVersionShort(this Assembly assembly)
        {
            var assemblyLocation = GetAssemblyLocation(assembly);

            if (assemblyLocation == null)
                return UndefinedVersion;

            try
            {
                var info = FileVersionInfo.GetVersionInfo(assemblyLocation);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
            catch (SystemException)
            {
            }

            return UndefinedVersion;
        }

        internal static Version GetProductVersion(this Assembly assembly)
        {
            var assemblyLocation = GetAssemblyLocation(assembly);

            if (assemblyLocation == null)
                return UndefinedVersion;

            try
            {
                var info = FileVersionInfo.GetVersionInfo(assemblyLocation);
                return new Version(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart);
            }
            catch (SystemException)
            {
            }

            return UndefinedVersion;
        }

        internal static Version GetProductVersionShort(this Assembly assembly)
        {
            var assemblyLocation = GetAssemblyLocation(assembly);

            if (assemblyLocation == null)
                return UndefinedVersion;

            try
            {
                var info = FileVersionInfo.GetVersionInfo(assemblyLocation);
                return new Version(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart);
            }
            catch (SystemException)
            {
            }

            return UndefinedVersion;
        }

        internal static int GetProductRelease(this Assembly assembly)
        {
            // Unlike the other readers, this one has no null check. A null location reaches
            // GetVersionInfo, and the resulting exception, like any other, is caught and turned
            // into 0.
            try
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(GetAssemblyLocation(assembly));
                return versionInfo.ProductPrivatePart;
            }
            catch
            {
                return 0;
            }
        }

        internal static string GetAssemblyVersion(this Assembly assembly, int fieldCount = 4)
        {
            // ToString(fieldCount) throws ArgumentException when fieldCount is outside 0 to 4 or
            // above the number of parts the assembly version defines.
            return assembly.GetName().Version.ToString(fieldCount);
        }

        private static string GetAssemblyLocation(Assembly assembly)
        {
            return assembly.Location;
        }
    }
}
