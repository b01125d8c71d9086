using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Hydra.Sdk.Common.Extension;
using Hydra.Sdk.Windows.Config.Patching;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Misc;
using Newtonsoft.Json;

namespace Hydra.Sdk.Windows.Config
{
   public class HydraConfig
   {
      /// <summary>
      /// Each placeholder must match the bundled template text exactly. A placeholder absent from
      /// the template is simply not replaced.
      /// </summary>
      private const string TemplateEventName = "$templateEventName$";
      private const string TemplateFilename = "hydra.cfg";
      private const string TemplateHash = "$templateHash$";

      private const string Routes = "$ROUTES$";

      private const string Patterns = "$PATTERNS$";

      private const string TorrentsFilename = "torrents.txt";

      private const string PortsFilename = "hydra_torrent_ports.json";

      private readonly string hydraConfigTemplate;

      private readonly ResourceExtractor resourceExtracter;

      /// <summary>
      /// The template is read once per instance. Resources are looked up as namespace + "." + file
      /// name.
      /// </summary>
      public HydraConfig()
      {
         resourceExtracter = HydraIoc.Container.Resolve<ResourceExtractor>();
         hydraConfigTemplate = GetHydraConfigTemplate();
      }

      public string ConfigurationPatch
      {
         get;
         set;
      }


      /// <summary>
      /// The patch is built anew on each call from the provide and remote config patches, the
      /// fireshield config and the bypass rules.
      /// </summary>
      public string GetHydraConfig(HydraConfigParams configParams)
      {
         var routesSection = FillRoutes(configParams);

         // When no servers are given, Routes becomes an empty string.
         var template = hydraConfigTemplate
            .Replace(TemplateHash, configParams.UserHash)
            .Replace(TemplateEventName, configParams.ExitEventName)
            .Replace(Routes, routesSection)
            .Replace(Patterns, FillPorts());

         // The provide and remote config patches are JSON objects of "path": value pairs; the
         // fireshield config goes in whole under "fireshield".
         var patch = string.Join(",\r\n", new[]
            {
               ToPatchPairs(configParams.ProvideConfigPatch),
               ToPatchPairs(configParams.ConfigPatch),
               string.IsNullOrWhiteSpace(configParams.FireshieldPatch) ? string.Empty : "\"fireshield\": " + configParams.FireshieldPatch
            }.Where(x => x.Length > 0));

         // An empty non-null list adds nothing: with a blank patch, the join yields "" and the
         // patcher is skipped.
         if (configParams.BypassDomains != null)
         {
            if (string.IsNullOrWhiteSpace(patch))
            {
               patch = string.Empty;
            }
            else
            {
               patch += ",\r\n";
            }

            // For "a.com" this adds: "modules.viper.dns-proxy.proxy-rules[]": {"type": "bypass",
            // "FQDN": "a.com"}.
            patch +=
               string.Join(",\r\n",
                  configParams.BypassDomains.Select(
                     x => "\"modules.viper.dns-proxy.proxy-rules[]\": {\"type\": \"bypass\", \"FQDN\": \"" + x + "\"}"));
         }

         return string.IsNullOrWhiteSpace(patch)
            ? template
            : HydraConfigPatcher.PatchConfig(template, patch);
      }

      #region private methods

      /// <summary>
      /// Strips the braces of a JSON object, e.g. {"a.b": 1} gives "a.b": 1; null, blank and {}
      /// give "".
      /// </summary>
      private static string ToPatchPairs(string jsonObject)
      {
         var text = jsonObject?.Trim();
         return string.IsNullOrEmpty(text) ? string.Empty : text.Substring(1, text.Length - 2).Trim();
      }

      /// <summary>
      /// Uses the bundled torrent list. Returns "" when Servers is null or empty, even if torrent
      /// IPs exist.
      /// </summary>
      private string FillRoutes(HydraConfigParams configParams)
      {
         var torrentsArray = GetTorrents();

         torrentsArray.Shuffle(new Random());


         var result = string.Empty;
         if (configParams.Servers != null && configParams.Servers.Any())
         {
            var serversObject = new Dictionary<string, string[]>
            {
               {"ips", configParams.Servers.ToArray()},
               {"sni_tag", new[] {"default"}}
            };
            var torrentsObject = new Dictionary<string, string[]>
            {
               {"ips", torrentsArray},
               {"sni_tag", new[] {"default"}}
            };

            // Produces
            // {"default":{"sections":[{"servers":[{"ips":[..],"sni_tag":["default"]}]},{"torrents":[{"ips":[..],"sni_tag":["default"]}]}]}}.
            var defaultObject = new Dictionary<string, Dictionary<string, object[]>>
            {
               {
                  "default", new Dictionary<string, object[]>
            {
               {"sections", new object[] {new {servers = new object[] {serversObject}}, new {torrents = new object[] {torrentsObject}}}}
            }
               }
            };

            result = JsonConvert.SerializeObject(defaultObject);
         }

         return result;
      }

      /// <summary>
      /// Re-reads the ports resource on every call and wraps it as {"torrent":[...]}.
      /// </summary>
      private string FillPorts()
      {
         var resourceNamePrefix = GetType().Namespace;

         var ports =
            JsonConvert.DeserializeObject<TorrentPort[]>(
               resourceExtracter.Extract(resourceNamePrefix + "." + PortsFilename));

         var patternObject = new Dictionary<string, TorrentPort[]> {{"torrent", ports}};

         return JsonConvert.SerializeObject(patternObject);
      }

      private string[] GetTorrents()
      {
         // Line breaks are removed before splitting, so "a;\r\nb;" gives ["a","b"]. Empty entries
         // are dropped, but spaces are kept.
         return GetTorrentsText().Replace("\n", string.Empty).Replace("\r", string.Empty).Split(new[] {";"},
            StringSplitOptions.RemoveEmptyEntries);
      }

      private string GetHydraConfigTemplate()
      {
         var resourceNamePrefix = GetType().Namespace;
         return resourceExtracter.Extract(resourceNamePrefix + "." + TemplateFilename);
      }

      private string GetTorrentsText()
      {
         var resourceNamePrefix = GetType().Namespace;
         return resourceExtracter.Extract(resourceNamePrefix + "." + TorrentsFilename);
      }

      #endregion
   }
}
