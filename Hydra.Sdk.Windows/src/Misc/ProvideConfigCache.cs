/*
 * Caches a provided configuration as two text files under the SDK data path, one for its version
 * and one for its data. Callers compare the stored version, read the stored data and save a newer
 * Config. Reads create a missing file empty, so a first run returns string.Empty. Any file error
 * is traced and yields string.Empty or a skipped save.
 */
using System;
using System.IO;
using Backend.UserApi.Model.Provide;
using Hydra.Sdk.Windows.Logger;

namespace Hydra.Sdk.Windows.Misc
{
    internal static class ProvideConfigCache
    {
        private static readonly string ProvideConfigPath = Path.Combine(SdkFilePath.Get, "provideConfig");
        private static readonly string ProvideConfigVersionPath = Path.Combine(SdkFilePath.Get, "provideConfigVersion");

        internal static string GetCurrentProvideConfigVersion()
        {
            try
            {
                // Reading creates the version file as a side effect when it is absent.
                EnsureFileExists(ProvideConfigVersionPath);
                return File.ReadAllText(ProvideConfigVersionPath);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during get current provide config version, error message is [{ex.Message}]");
            }
            return string.Empty;
        }

        internal static string GetCurrentProvideConfig()
        {
            try
            {
                EnsureFileExists(ProvideConfigPath);
                return File.ReadAllText(ProvideConfigPath);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during get current provide config, error message is [{ex.Message}]");
            }
            return string.Empty;
        }

        /// <summary>
        /// A null config is ignored. The version is written before the data, so a failed data write
        /// can leave the new version beside the old data.
        /// </summary>
        internal static void SaveProvideConfig(global::Backend.UserApi.Model.Provide.Config provideConfig)
        {
            if (provideConfig == null)
            {
                return;
            }
            try
            {
                File.WriteAllText(ProvideConfigVersionPath, provideConfig.Version);
                File.WriteAllText(ProvideConfigPath, provideConfig.Data);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during save provide config, error message is [{ex.Message}]");
            }
        }

        /// <summary>
        /// Creating the empty file means later reads succeed with string.Empty instead of throwing.
        /// </summary>
        private static void EnsureFileExists(string filePath)
        {
            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, string.Empty);
            }
        }
    }
}
