/*
 * Keeps the Fireshield configuration as one file in the SDK folder, caches the last saved text in
 * memory, and writes per-category domain lists as separate files next to it. The constructor
 * creates the folder first, so later reads and writes can rely on it existing. It also takes a
 * ResourceExtractor from HydraIoc, so that registration must exist before this class is resolved.
 * Saving or deleting the config updates both the cache and the file, while reads use the cache
 * first and fall back to disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Hydra.Sdk.Windows.Config.Model;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Windows.Config
{
    internal class ConfigFileManager : IConfigFileManager
    {
        private const string FireshieldTemplateName = "fireshield.json";

        private readonly ResourceExtractor resourceExtractor;

        private readonly string configPath = SdkFilePath.Get;
        private readonly string fireshieldConfigPath;

        private string fireshieldConfig;

        public ConfigFileManager()
        {
            Directory.CreateDirectory(configPath);

            resourceExtractor = HydraIoc.Container.Resolve<ResourceExtractor>();

            fireshieldConfigPath = Path.Combine(configPath, "fireshield");
        }

        /// <summary>
        /// Runs on a pool thread, and any parse, cast or write failure is only traced, so the
        /// returned task still completes normally. For a patch {"domains":{"ads":["x","y"]}} it
        /// writes a file named after the cleaned key ads, holding the two lines x and y.
        /// </summary>
        public async Task EnsureFileRules(string fireshieldPatch)
        {
            await Task.Run(() =>
                {
                    try
                    {
                        if(string.IsNullOrEmpty(fireshieldPatch))
                            return;

                        // A missing domains key gives null, but a domains value that is not an
                        // object makes the cast throw, which lands in the catch below.
                        var domains = (JObject)JObject.Parse(fireshieldPatch)["domains"];

                        if (domains == null)
                            return;

                        foreach (var domain in domains)
                        {
                            var domainRule = new Model.CategoryRule.DomainRule
                            {
                                Category = domain.Key,
                                DomainAddresses = domain.Value.ToObject<System.Collections.Generic.List<string>>()
                            };

                            // A file with the same name is overwritten.
                            File.WriteAllLines(Path.Combine(configPath, domainRule.Category.RemoveIllegalCharacters()),
                                domainRule.DomainAddresses);
                        }
                    }
                    catch (Exception ex)
                    {
                        HydraLogger.Trace("An error occurred during ensure Fireshield File Rules, error message is [" + ex.Message + "]");
                    }
                }).ConfigureAwait(false);
        }

        public string GetFireshieldConfigTemplate()
        {
            // The resource name is the namespace of the runtime type plus the template file name.
            return resourceExtractor.Extract(GetType().Namespace + "." + FireshieldTemplateName);
        }

        public void SaveFireshieldConfig(string config)
        {
            fireshieldConfig = config;
            File.WriteAllText(fireshieldConfigPath, config);
        }

        public bool FireshieldConfigExists()
        {
            var file = new FileInfo(fireshieldConfigPath);
            // An empty file counts as missing.
            return file.Exists && file.Length > 0;
        }

        public string GetFireshieldConfig()
        {
            // Text read from disk is not cached, so each call made before a save reads the file
            // again.
            if (string.IsNullOrEmpty(fireshieldConfig))
            {
                if (!File.Exists(fireshieldConfigPath))
                    return string.Empty;

                return File.ReadAllText(fireshieldConfigPath);
            }

            return fireshieldConfig;
        }

        public void DeleteFireshieldConfig()
        {
            fireshieldConfig = string.Empty;
            File.Delete(fireshieldConfigPath);
        }
    }
}
