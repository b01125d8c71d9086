using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Hydra.Sdk.Common.Extension;
using Hydra.Sdk.Common.IoC;
using Hydra.Sdk.Vpn2.Config.Patching;
using Hydra.Sdk.Vpn2.Utility;
using Newtonsoft.Json;

namespace Hydra.Sdk.Vpn2.Config
{
   /// <summary>
   /// Shape of one "port-range" entry in the bundled torrent ports file.
   /// </summary>
   internal class PortRange
   {
      [JsonProperty("low")]
      public int Low
      {
         get;
         set;
      }

      [JsonProperty("high")]
      public int High
      {
         get;
         set;
      }
   }

   /// <summary>
   /// Maps one entry of the bundled torrent ports JSON. Fields missing from the file come out as
   /// null or 0 and are serialized back that way.
   /// </summary>
   internal class TorrentPort
   {
      [JsonProperty("port-range")]
      public PortRange PortRange
      {
         get;
         set;
      }

      [JsonProperty("port")]
      public int Port
      {
         get;
         set;
      }

      [JsonProperty("proto")]
      public string Proto
      {
         get;
         set;
      }
   }

   public class HydraConfig
   {
      /// <summary>
      /// Each placeholder must match the bundled template text exactly. A placeholder absent from
      /// the template is simply not replaced.
      /// </summary>
      private const string TemplateAuthString = "$templateAuthString$";
      private const string TemplateChannel = "$templateChannel$";
      private const string TemplateEventName = "$templateEventName$";
      private const string TemplateFilename = "hydra.cfg";
      private const string TemplateHash = "$templateHash$";
      private const string TemplateIp = "$templateIp$";
      private const string TemplateManagementPort = "$templateManagementPort$";
      private const string TemplatePort = "$templatePort$";
      private const string TemplateVersion = "$templateVersion$";

      private const string Routes = "$ROUTES$";

      private const string Patterns = "$PATTERNS$";

      private const string TorrentsFilename = "torrents.txt";

      private const string PortsFilename = "hydra_torrent_ports.json";

      private const string TemplateIsPkiOn = "$isPkiOnTemplate$";

      private readonly string hydraConfigTemplate;

      private readonly ResourceExtracter resourceExtracter;

      /// <summary>
      /// The template is read once per instance. Resources are looked up as namespace + "." + file
      /// name.
      /// </summary>
      internal HydraConfig()
      {
         resourceExtracter = HydraIoc.Container.Resolve<ResourceExtracter>();
         hydraConfigTemplate = GetHydraConfigTemplate();
      }

      public string ConfigurationPatch
      {
         get;
         set;
      }


      /// <summary>
      /// Each call appends the bypass rules to configParams.Patch, so reusing one params object
      /// repeats the rules on every call.
      /// </summary>
      public string GetHydraConfig(HydraConfigParams configParams)
      {
         var routesSection = FillRoutes(configParams);

         // When no servers are given, Routes becomes an empty string. IsPkiOn is written as "2" or
         // "0".
         var template = hydraConfigTemplate
            .Replace(TemplateIp, configParams.DestinationIp)
            .Replace(TemplatePort, configParams.DestinationPort.ToString())
            .Replace(TemplateManagementPort, configParams.ManagementPort.ToString())
            .Replace(TemplateAuthString, configParams.ConnectionString)
            .Replace(TemplateHash, configParams.UserHash)
            .Replace(TemplateChannel, configParams.Channel)
            .Replace(TemplateVersion, configParams.Version)
            .Replace(TemplateEventName, configParams.ExitEventName)
            .Replace(Routes, routesSection)
            .Replace(Patterns, FillPorts())
            .Replace(TemplateIsPkiOn, (configParams.IsPkiOn ? 2 : 0).ToString());

         // An empty non-null list adds nothing: with a blank Patch, the join yields "" and the
         // patcher is skipped.
         if (configParams.BypassDomains != null)
         {
            if (string.IsNullOrWhiteSpace(configParams.Patch))
            {
               configParams.Patch = string.Empty;
            }
            else
            {
               configParams.Patch += ",\r\n";
            }

            // For "a.com" this adds: "modules.viper.dns-proxy.proxy-rules[]": {"type": "bypass",
            // "FQDN": "a.com"}.
            configParams.Patch +=
               string.Join(",\r\n",
                  configParams.BypassDomains.Select(
                     x => "\"modules.viper.dns-proxy.proxy-rules[]\": {\"type\": \"bypass\", \"FQDN\": \"" + x + "\"}"));
         }

         return string.IsNullOrWhiteSpace(configParams.Patch)
            ? template
            : HydraConfigPatcher.PatchConfig(template, configParams.Patch);
      }

      #region private methods

      /// <summary>
      /// Uses the bundled torrent list when no IpAddresses are given. Returns "" when Servers is
      /// null or empty, even if torrent IPs exist.
      /// </summary>
      private string FillRoutes(HydraConfigParams configParams)
      {
         IEnumerable<string> torrents;

         if (configParams.IpAddresses == null || !configParams.IpAddresses.Any())
         {
            var templateTorrents = GetTorrents();
            torrents = templateTorrents;
         }
         else
         {
            torrents = configParams.IpAddresses;
         }

         // A caller's string[] is reused rather than copied, so whatever Shuffle does to it
         // reaches configParams.IpAddresses.
         var torrentsArray = torrents as string[] ?? torrents.ToArray();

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

         const string portsFileName = PortsFilename;

         var ports =
            JsonConvert.DeserializeObject<TorrentPort[]>(
               resourceExtracter.Extract(resourceNamePrefix + "." + portsFileName));

         var patternObject = new Dictionary<string, TorrentPort[]> {{"torrent", ports}};

         return JsonConvert.SerializeObject(patternObject);
      }

      private string[] GetTorrents()
      {
         var replace = GetTorrentsText();

         // Line breaks are removed before splitting, so "a;\r\nb;" gives ["a","b"]. Empty entries
         // are dropped, but spaces are kept.
         return replace.Replace("\n", string.Empty).Replace("\r", string.Empty).Split(new[] {";"},
            StringSplitOptions.RemoveEmptyEntries);
      }

      private string GetHydraConfigTemplate()
      {
         var resourceNamePrefix = GetType().Namespace;
         const string templateFileName = TemplateFilename;
         return resourceExtracter.Extract(resourceNamePrefix + "." + templateFileName);
      }

      private string GetTorrentsText()
      {
         var resourceNamePrefix = GetType().Namespace;
         const string torrentsFileName = TorrentsFilename;
         return resourceExtracter.Extract(resourceNamePrefix + "." + torrentsFileName);
      }

      #endregion
   }
}
