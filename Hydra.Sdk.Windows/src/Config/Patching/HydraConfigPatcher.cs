/*
 * Applies a patch of dotted key paths to a JSON configuration and returns the patched JSON. Each
 * patch key, such as "a.b[2].c", is walked through the source dictionary. Its value then replaces
 * the last member, or is appended to it when the key ends in "[]". Any failure is logged and the
 * unpatched source is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hydra.Sdk.Common;
using Hydra.Sdk.Windows.Logger;
using Newtonsoft.Json;

namespace Hydra.Sdk.Windows.Config.Patching
{
    static class HydraConfigPatcher
    {
        public static string PatchConfig(string sourceConfig, string patchConfig)
        {
            if (string.IsNullOrWhiteSpace(patchConfig))
            {
                return sourceConfig;
            }

            try
            {
                dynamic sourceConfigDictionary = JsonConvert.DeserializeObject<IDictionary<string, object>>(sourceConfig, new DictionaryJsonConverter());
                // The patch is a bare list of members, such as "\"log.level\": 3", so braces are
                // added to make it a JSON object.
                dynamic patchConfigDictionary = JsonConvert.DeserializeObject<IDictionary<string, object>>("{" + patchConfig + "}", new DictionaryJsonConverter());

                foreach (string keyPath in patchConfigDictionary.Keys)
                {
                    var objectToUpdate = sourceConfigDictionary;
                    var keys = keyPath.Split(new[] {'.'});
                    // Every segment except the last is navigated; the last one names the member to
                    // set.
                    for (var i = 0; i < keys.Length - 1; i++)
                    {
                        var key = keys[i];
                        var idx = -1;
                        
                        if (key.Contains("["))
                        {
                            var arrayOpenIndex = key.IndexOf("[", StringComparison.Ordinal);
                            // For "servers[2]" this gives "[2]", trimming its first and last
                            // characters leaves "2", and key becomes "servers".
                            var indexString = key.Substring(arrayOpenIndex, key.Length - arrayOpenIndex);
                            indexString = indexString.Substring(1, indexString.Length - 2);
                            idx = int.Parse(indexString);

                            key = key.Substring(0, arrayOpenIndex);
                        }
                        
                        objectToUpdate = objectToUpdate[key];
                        if (idx >= 0)
                        {
                            objectToUpdate = objectToUpdate[idx];
                        }
                    }

                    var updateKeyPath = keys.Last();
                    if (updateKeyPath.EndsWith("[]"))
                    {
                        updateKeyPath = updateKeyPath.Substring(0, updateKeyPath.Length - 2);
                        // The patch value must itself be a list here; its items are added to the
                        // existing array rather than replacing it.
                        objectToUpdate[updateKeyPath].AddRange(patchConfigDictionary[keyPath]);
                    }
                    else
                    {
                        objectToUpdate[updateKeyPath] = patchConfigDictionary[keyPath];
                    }
                }

                return JsonConvert.SerializeObject(sourceConfigDictionary, Formatting.None);
            }
            catch (Exception e)
            {
                HydraLogger.Error("Could not patch hydra configuration", e);

                return sourceConfig;
            }
        }
    }
}
