/*
 * Keeps per-carrier copies of bypass domains and network rules as plain text files, each with a
 * companion hash file, in one folder under the SDK data path. Callers check
 * IsBypassDomainsUpToDate or IsNetworkRulesUpToDate against a hash and, when stale, Save the new
 * content. Readers then return the domains as a list of lines or parse the rules JSON into rule
 * objects. All file errors are traced and turned into empty results or skipped writes rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend.UserApi.Model.Network;
using Hydra.Sdk.Windows.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Hydra.Sdk.Windows.Misc
{
    internal static class NetworkRulesCache
    {
        /// <summary>
        /// Resolved once when the type is first used. Per carrier it holds {carrierId}_bpl,
        /// _bpl_hash, _rules and _rules_hash.
        /// </summary>
        private static readonly string NetworkRulesPath = Path.Combine(SdkFilePath.Get, "NetworkRules");
        private const string ActionSection = "action";
        private const string TypeSection = "type";
        private const string SSidSection = "ssid";
        private const string BSsidSection = "bssid";
        private const string EnableActionValue = "enable";
        /// <summary>
        /// The save methods do not create this folder, so this must run before them. Otherwise
        /// their writes fail and are only traced, as is a failure here.
        /// </summary>
        internal static void CreateNetworkRulesDurectory()
        {
            try
            {
                if (!Directory.Exists(NetworkRulesPath))
                {
                    Directory.CreateDirectory(NetworkRulesPath);
                }
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during create network rules directory, error message is [{ex.Message}]");
            }
        }
        internal static List<string> GetBypassDomains(string carrierId)
        {
            if (!File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_bpl")))
            {
                return new List<string>();
            }
            // Splits on Environment.NewLine and drops empty lines, so "a.com\r\n\r\nb.com" gives
            // ["a.com", "b.com"]. An unreadable file reads as empty and gives an empty list.
            return ReadNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_bpl")).Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList().Where(x => !string.IsNullOrEmpty(x)).ToList();
        }
        internal static List<NetworkRuleBase> GetNetworkRules(string carrierId)
        {
            if (!File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_rules")))
            {
                return new List<NetworkRuleBase>();
            }
            var netRules = ReadNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_rules"));
            // Any parse failure, such as malformed JSON, the literal "null" or an unknown type
            // name, discards the whole rule set and yields an empty list.
            try
            {
                return ParseRules(netRules);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during parse network rules, error message is [{ex.Message}]");
            }
            return new List<NetworkRuleBase>();
        }
        internal static void SaveBypassDomains(string carrierId, string byPassHash, string remoteDomains)
        {
            // Content is written before its hash; each write fails independently and is only
            // traced.
            WriteNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_bpl"), string.Join(Environment.NewLine, remoteDomains));
            WriteNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_bpl_hash"), byPassHash);
        }
        internal static void SaveNetworkRules(string carrierId, string clientNetworksListHash, string networkRules)
        {
            WriteNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_rules"), networkRules);
            WriteNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_rules_hash"), clientNetworksListHash);
        }
        internal static bool IsBypassDomainsUpToDate(string carrierId, string byPassHash)
        {
            if (!File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_bpl_hash")))
            {
                return false;
            }
            // Stale unless the stored hash equals the given one ignoring case and the content file
            // also exists. A hash alone cannot mark a missing list as current.
            return ReadNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_bpl_hash")).Equals(byPassHash, StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_bpl"));
        }
        internal static bool IsNetworkRulesUpToDate(string carrierId, string clientNetworksListHash)
        {
            if (!File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_rules_hash")))
            {
                return false;
            }
            return ReadNetworkRules(Path.Combine(NetworkRulesPath, carrierId + "_rules_hash")).Equals(clientNetworksListHash, StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(NetworkRulesPath, carrierId + "_rules"));
        }
        /// <summary>
        /// Expects a JSON array of objects. An entry without a readable "action" is skipped. Only
        /// the exact, case-sensitive action "enable" means true; any other action means false.
        /// </summary>
        private static List<NetworkRuleBase> ParseRules(string networkRulesJson)
        {
            if (string.IsNullOrEmpty(networkRulesJson))
            {
                return new List<NetworkRuleBase>();
            }
            var rulesJsonArray = JsonConvert.DeserializeObject<List<JObject>>(networkRulesJson);
            List<NetworkRuleBase> rules = new List<NetworkRuleBase>();
            foreach (var rule in rulesJsonArray)
            {
                string action;
                if (TryParse(rule, ActionSection, out action))
                {
                    var actionVal = action == EnableActionValue;
                    if (TryParse(rule, TypeSection, out string typeName))
                    {
                        // The type name is matched case-insensitively, so "wifi" and "WiFi" both
                        // select Wifi. A name outside NetworkType throws here, and the caller
                        // catches it.
                        switch ((NetworkType)System.Enum.Parse(typeof(NetworkType), typeName, true))
                        {
                            // An explicit "Default" type adds no rule, unlike an entry with no
                            // readable type, which adds a DefaultNetworkRule.
                            case NetworkType.Default:
                                break;
                            case NetworkType.Wifi:
                                var ssids = ParseIdsSection(SSidSection, rule);
                                var bSsids = ParseIdsSection(BSsidSection, rule);
                                rules.Add(new WifiNetworkRule(ssids, bSsids, actionVal));
                                break;
                            case NetworkType.WWan:
                                rules.Add(new WWanNetworkRule(actionVal));
                                break;
                            case NetworkType.Lan:
                                rules.Add(new LanNetworkRule(actionVal));
                                break;
                        }
                    }
                    else
                    {
                        rules.Add(new DefaultNetworkRule(actionVal));
                    }
                }
            }
            return rules;
        }
        /// <summary>
        /// Returns an empty list when the section is absent or not a JSON array. Otherwise each
        /// element's ToString text is kept and empty entries are removed.
        /// </summary>
        private static List<string> ParseIdsSection(string sectionName, dynamic rule)
        {
            List<string> ssids = new List<string>();
            var section = rule[sectionName];
            if (section == null || section.Type != JTokenType.Array)
            {
                return ssids;
            }
            var sids = JArray.Parse(section.ToString());
            foreach (var sid in sids)
            {
                ssids.Add(sid.ToString());
            }
            ssids = ssids.Where(x => !string.IsNullOrEmpty(x)).ToList();
            return ssids;
        }
        /// <summary>
        /// Leaves result at its default and returns false when reading or converting the value
        /// throws one of the caught exception kinds. Any other exception reaches the caller.
        /// </summary>
        private static bool TryParse<TResult>(JObject source, string key, out TResult result)
        {
            result = default(TResult);
            try
            {
                result = source[key].Value<TResult>();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns string.Empty on any read failure, so callers cannot tell an unreadable file from
        /// an empty one.
        /// </summary>
        private static string ReadNetworkRules(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during read network rules, error message is [{ex.Message}]");
            }
            return string.Empty;
        }
        private static void WriteNetworkRules(string path, string content)
        {
            try
            {
                File.WriteAllText(path, content);
            }
            catch (Exception ex)
            {
                HydraLogger.Trace($"An error occurred during save network rules, error message is [{ex.Message}]");
            }
        }
    }
}
