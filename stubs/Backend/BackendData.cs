// Stands for the VPN backend's store: the carriers (VPN projects) with their plan, countries and
// servers, custom locations, bypass domains, network rules and engine config, read from
// backend-data.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendStandIn
{
    public class BackendData
    {
        /// <summary>
        /// Public client settings served by user/config.
        /// </summary>
        public Dictionary<string, string> Config { get; set; }

        public List<CarrierData> Carriers { get; set; }

        public static BackendData Load(string path)
        {
            return JsonConvert.DeserializeObject<BackendData>(File.ReadAllText(path));
        }

        public CarrierData FindCarrier(string carrierId)
        {
            return Carriers.FirstOrDefault(carrier => carrier.Id == carrierId);
        }
    }

    public class CarrierData
    {
        public string Id { get; set; }
        public BundleData Bundle { get; set; }
        public List<string> Support { get; set; }
        public string Certificate { get; set; }
        public ProviderConfigData ProviderConfig { get; set; }

        /// <summary>
        /// Further remote config sections (config patches), served as they are.
        /// </summary>
        public JObject RemoteConfig { get; set; }

        public List<CountryData> Countries { get; set; }
        public List<string> Locations { get; set; }
        public List<string> BypassDomains { get; set; }
        public JArray NetworkRules { get; set; }
    }

    public class BundleData
    {
        public long Id { get; set; }
        public string Name { get; set; }

        [JsonProperty("devices_limit")]
        public int DevicesLimit { get; set; }

        [JsonProperty("sessions_limit")]
        public int SessionsLimit { get; set; }

        /// <summary>
        /// Bytes a subscriber may use; 0 means unlimited.
        /// </summary>
        [JsonProperty("traffic_limit")]
        public long TrafficLimit { get; set; }
    }

    public class CountryData
    {
        public string Country { get; set; }
        public List<ServerData> Servers { get; set; }
    }

    public class ServerData
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Port { get; set; }
    }

    public class ProviderConfigData
    {
        public string Version { get; set; }
        public string Data { get; set; }
    }
}
