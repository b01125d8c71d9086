/*
 * Edits the Fireshield JSON configuration held by the config file manager: categories,
 * per-category domain rules, services, the enabled flag and the alert page. Each editing method
 * parses the stored text, or the template when nothing is stored, changes the resulting JObject
 * and saves the whole document back as indented text. Nothing is cached between calls, so every
 * call starts from what was last saved. Several methods return without saving when the section
 * they edit is missing.
 */
using System;
using System.Linq;
using Hydra.Sdk.Windows.Config;
using Hydra.Sdk.Windows.Enum;
using Hydra.Sdk.Windows.IoC;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Windows.Services
{
    public class FireshieldService : IFireshieldService
    {
        #region Private fields

        private readonly IConfigFileManager configFileManager;

        #endregion

        #region Ctor

        public FireshieldService()
        {
            // The manager comes from the shared IoC container rather than the constructor, so the
            // container must be set up before this service is created.
            configFileManager = HydraIoc.Container.Resolve<IConfigFileManager>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// An empty or null stored config falls back to the template, so edits made before
        /// EnsureFireshieldConfig still start from a full document; JObject.Parse throws if the
        /// text is not a JSON object.
        /// </summary>
        private JObject GetParsedConfig()
        {
            string rawConfig = configFileManager.GetFireshieldConfig();
            return JObject.Parse(string.IsNullOrEmpty(rawConfig)
                ? configFileManager.GetFireshieldConfigTemplate()
                : rawConfig);
        }

        #endregion

        public string GetFireshieldConfig()
        {
            return configFileManager.GetFireshieldConfig();
        }

        public void ReplaceFireshieldConfig(string newFireshieldConfig)
        {
            configFileManager.SaveFireshieldConfig(newFireshieldConfig);
        }

        public void EnsureFireshieldConfig()
        {
            if (!string.IsNullOrEmpty(configFileManager.GetFireshieldConfig()))
            {
                return;
            }

            string fireshieldTemplate = configFileManager.GetFireshieldConfigTemplate();
            // Parsing the template checks that it is a JSON object, and ToString saves it
            // re-formatted with indentation.
            JObject deserialized = JObject.Parse(fireshieldTemplate);

            configFileManager.SaveFireshieldConfig(deserialized.ToString());
        }

        public void EnsureCategory(string categoryName, FireshieldCategoryType fireshieldCategoryType)
        {
            if (string.IsNullOrEmpty(categoryName) || fireshieldCategoryType == null)
            {
                return;
            }

            JObject parsedConfig = GetParsedConfig();
            JToken categories = parsedConfig?["categories"];
            if (categories == null)
            {
                return;
            }

            // Categories are matched on their category name ignoring case, so "Ads" and "ads"
            // refer to the same entry.
            JToken categoryExisting = categories.Children()
                .FirstOrDefault(x => ((string) x.SelectToken("category")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));
            if (categoryExisting == null)
            {
                ((JArray) categories).Add(new JObject
                {
                    new JProperty("category", categoryName),
                    new JProperty("type", fireshieldCategoryType?.Value)
                });
            }
            else
            {
                // An existing category keeps its stored name and only gets the new type.
                categoryExisting["type"] = fireshieldCategoryType.Value;
            }

            JToken domains = parsedConfig?["domains"];
            // Domain keys are looked up by exact name, unlike the case-insensitive category match;
            // a new category gets an empty rule array.
            if (domains != null && domains[categoryName] == null)
            {
                ((JObject) domains).Add(new JProperty(categoryName, new JArray()));
            }

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void RemoveCategory(string categoryName)
        {
            JObject parsedConfig = GetParsedConfig();
            JToken categories = parsedConfig?["categories"];
            if (categories == null)
            {
                return;
            }

            JToken categoryExisting = categories.Children()
                .FirstOrDefault(x => ((string) x.SelectToken("category")).Equals(categoryName, StringComparison.OrdinalIgnoreCase));
            // A missing category or domains entry is skipped, but the config is still saved.
            categoryExisting?.Remove();

            ((JObject) parsedConfig?["domains"])?.Remove(categoryName);

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void EnsureCategoryRules(string categoryName, System.Collections.Generic.IList<string> categoryRules)
        {
            JObject parsedConfig = GetParsedConfig();
            JToken domains = parsedConfig?["domains"];

            if (domains == null)
            {
                // A missing domains section is added before the arguments are checked, but that
                // change is saved only when the arguments are valid.
                parsedConfig?.Add(new JProperty("domains", new JObject()));
                domains = parsedConfig?["domains"];
            }

            if (string.IsNullOrEmpty(categoryName) || categoryRules == null)
            {
                return;
            }

            if (domains[categoryName] == null)
            {
                ((JObject) domains).Add(new JProperty(categoryName, new JArray(categoryRules)));
            }
            else
            {
                // Rules are replaced as a whole, not merged: calling with ["a.com"] on a category
                // holding ["b.com"] leaves just ["a.com"].
                domains[categoryName] = new JArray(categoryRules);
            }

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void RemoveCategoryRules(string categoryName)
        {
            JObject parsedConfig = GetParsedConfig();

            ((JObject)parsedConfig?["domains"])?.Remove(categoryName);
            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void AddService(string serviceDatabaseName)
        {
            JObject parsedConfig = GetParsedConfig();
            JToken services = parsedConfig?["services"];
            // Service names compare ignoring case, so adding one already present in any case
            // leaves the file unchanged.
            if (services == null || services.Any(x => ((string) x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ((JArray) parsedConfig?["services"])?.Add(serviceDatabaseName);

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void RemoveService(string serviceDatabaseName)
        {
            JObject parsedConfig = GetParsedConfig();
            JToken services = parsedConfig?["services"];
            if (services == null)
            {
                return;
            }

            JToken service =
                services.FirstOrDefault(x => ((string) x).Equals(serviceDatabaseName, StringComparison.OrdinalIgnoreCase));
            ((JArray) parsedConfig?["services"])?.Remove(service);

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void EnableFireshield(bool enabled)
        {
            JObject parsedConfig = GetParsedConfig();
            // The indexer creates the enabled property when it is absent.
            parsedConfig["enabled"] = enabled;

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void ConfigureAlertPage(string domain, string path)
        {
            JObject parsedConfig = GetParsedConfig();
            JToken alertPage = parsedConfig?["alert_page"];

            // Domain and path are set only on an existing alert_page object; none is created.
            if (alertPage == null)
            {
                return;
            }

            alertPage["domain"] = domain;
            alertPage["path"] = path;

            configFileManager.SaveFireshieldConfig(parsedConfig.ToString());
        }

        public void DeleteFireshieldConfig()
        {
            configFileManager.DeleteFireshieldConfig();
        }
    }
}
